// Stand-in for Entity Framework 6: only the members the project calls. The work is handed on to
// EF Core 3.1 with Npgsql's provider; as with EF6's database-first model, the mapping (tables, keys,
// identity columns, foreign keys) is read from the database itself.
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using EFCore = Microsoft.EntityFrameworkCore;

namespace System.Data.Entity
{
    public class DbContext : IDisposable
    {
        readonly CoreContext inner;

        protected DbContext(string nameOrConnectionString)
        {
            // Only the name= form is looked up in the config file here; EF6 also looks up a bare
            // name there, whereas this stub passes any other string straight to Npgsql as a
            // connection string.
            string connectionString = nameOrConnectionString;
            if (nameOrConnectionString.StartsWith("name="))
            {
                var name = nameOrConnectionString.Substring(5);
                connectionString = ConfigurationManager.ConnectionStrings[name]?.ConnectionString
                    ?? throw new InvalidOperationException("No connection string named '" + name + "' could be found in the application config file.");
            }
            inner = new CoreContext(GetType(), connectionString);
            Database = new Database(inner);
            foreach (var property in CoreContext.SetProperties(GetType()))
                property.SetValue(this, Activator.CreateInstance(property.PropertyType, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { inner }, null));
        }

        public Database Database { get; }

        /// <summary>
        /// Saves straight through EF Core. EF6 first validates the tracked entities and throws
        /// DbEntityValidationException when one fails, but this stub skips that check.
        /// </summary>
        public virtual int SaveChanges() => inner.SaveChanges();

        /// <summary>
        /// This stub never calls the method, so an override that throws
        /// UnintentionalCodeFirstException is never reached; EF6 calls it when it builds a Code
        /// First model.
        /// </summary>
        protected virtual void OnModelCreating(DbModelBuilder modelBuilder) { }

        public void Dispose() => inner.Dispose();
    }

    public class Database
    {
        readonly EFCore.DbContext context;
        internal Database(EFCore.DbContext context) { this.context = context; }

        public int? CommandTimeout
        {
            get => context.Database.GetCommandTimeout();
            set => context.Database.SetCommandTimeout(value);
        }
    }

    public class DbSet<TEntity> : IQueryable<TEntity> where TEntity : class
    {
        readonly EFCore.DbSet<TEntity> set;
        internal DbSet(EFCore.DbContext context) { set = context.Set<TEntity>(); }

        public TEntity Add(TEntity entity) { set.Add(entity); return entity; }
        public TEntity Remove(TEntity entity) { set.Remove(entity); return entity; }

        IQueryable<TEntity> Query => set;
        public Type ElementType => Query.ElementType;
        public Expression Expression => Query.Expression;
        public IQueryProvider Provider => Query.Provider;
        public IEnumerator<TEntity> GetEnumerator() => Query.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DbModelBuilder { }

    class CoreContext : EFCore.DbContext
    {
        readonly Type outerType;
        readonly string connectionString;

        public CoreContext(Type outerType, string connectionString)
        {
            this.outerType = outerType;
            this.connectionString = connectionString;
        }

        internal static IEnumerable<PropertyInfo> SetProperties(Type type) =>
            type.GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>));

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) => optionsBuilder.UseNpgsql(connectionString);

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            var tables = SetProperties(outerType).ToDictionary(p => p.Name, p => p.PropertyType.GetGenericArguments()[0]);
            var keys = new List<string[]>();
            var foreignKeys = new List<string[]>();
            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                Read(connection, @"SELECT k.table_name, k.column_name, CASE WHEN c.is_identity = 'YES' OR c.column_default LIKE 'nextval%' THEN 'Y' ELSE 'N' END
                    FROM information_schema.table_constraints t
                    JOIN information_schema.key_column_usage k ON k.constraint_name = t.constraint_name AND k.table_schema = t.table_schema
                    JOIN information_schema.columns c ON c.table_schema = k.table_schema AND c.table_name = k.table_name AND c.column_name = k.column_name
                    WHERE t.constraint_type = 'PRIMARY KEY' AND t.table_schema = current_schema() ORDER BY k.ordinal_position", keys);
                Read(connection, @"SELECT k.table_name, k.column_name, u.table_name
                    FROM information_schema.table_constraints t
                    JOIN information_schema.key_column_usage k ON k.constraint_name = t.constraint_name AND k.table_schema = t.table_schema
                    JOIN information_schema.constraint_column_usage u ON u.constraint_name = t.constraint_name AND u.table_schema = t.table_schema
                    WHERE t.constraint_type = 'FOREIGN KEY' AND t.table_schema = current_schema()", foreignKeys);
            }

            var entityTypes = tables.Values.ToList();
            var navigations = new HashSet<PropertyInfo>();
            foreach (var fk in foreignKeys.Where(f => tables.ContainsKey(f[0]) && tables.ContainsKey(f[2])))
            {
                Type dependent = tables[fk[0]], principal = tables[fk[2]];
                var navigation = dependent.GetProperties().FirstOrDefault(p => p.PropertyType == principal);
                if (navigation == null) continue;
                var inverse = principal.GetProperties().FirstOrDefault(p => p.PropertyType == typeof(ICollection<>).MakeGenericType(dependent));
                navigations.Add(navigation);
                if (inverse != null) navigations.Add(inverse);
                modelBuilder.Entity(dependent).HasOne(principal, navigation.Name).WithMany(inverse?.Name).HasForeignKey(fk[1]);
            }

            foreach (var table in tables)
            {
                var entity = modelBuilder.Entity(table.Value);
                entity.ToTable(table.Key);
                foreach (var property in table.Value.GetProperties().Where(p => !navigations.Contains(p) && IsNavigation(p.PropertyType, entityTypes)))
                    entity.Ignore(property.Name);
                var key = keys.Where(k => k[0] == table.Key).ToList();
                if (key.Count == 0) continue;
                entity.HasKey(key.Select(k => k[1]).ToArray());
                foreach (var column in key.Where(k => k[2] == "N"))
                    entity.Property(column[1]).ValueGeneratedNever();
            }
        }

        static bool IsNavigation(Type type, List<Type> entityTypes) =>
            entityTypes.Contains(type) || (type.IsGenericType && type.GetGenericArguments().Any(entityTypes.Contains));

        static void Read(NpgsqlConnection connection, string sql, List<string[]> rows)
        {
            using (var command = new NpgsqlCommand(sql, connection))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    rows.Add(new[] { reader.GetString(0), reader.GetString(1), reader.GetString(2) });
        }
    }
}

namespace System.Data.Entity.Infrastructure
{
    public class UnintentionalCodeFirstException : InvalidOperationException { }
}

namespace System.Data.Entity.Core.Objects
{
    public class ObjectParameter
    {
        public ObjectParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; set; }
    }
}

namespace System.Data.Entity.SqlServer
{
    /// <summary>Lets the project's using directive for the SQL Server provider compile; nothing of it is called.</summary>
    public static class SqlProviderServices { }
}
