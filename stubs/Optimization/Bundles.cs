// Stand-in for System.Web.Optimization: the bundle table BundleConfig fills, each bundle keeping the
// virtual paths of the files it takes in, in order.
using System.Collections.Generic;

namespace System.Web.Optimization
{
    public class Bundle
    {
        public Bundle(string virtualPath) { Path = virtualPath; }

        public string Path { get; }
        public List<string> Files { get; } = new List<string>();

        public Bundle Include(params string[] virtualPaths)
        {
            Files.AddRange(virtualPaths);
            return this;
        }
    }

    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath) : base(virtualPath) { }
    }

    public class BundleCollection : List<Bundle> { }

    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();
    }
}
