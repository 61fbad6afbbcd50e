using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EInvoice.Tests
{
    /// <summary>
    /// The test database (setup.sh) reset to the schema's empty tables and the sample data, and the
    /// places where the stand-ins keep what they were given.
    /// </summary>
    static class Db
    {
        public const string MingleRecords = "/tmp/einvoice/mingle-records.xml";
        public const string MailLog = "/tmp/einvoice/mail.log";
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

        /// <summary>
        /// Walks up from the output folder one parent at a time, stopping at the first folder that
        /// holds database/schema.sql.
        /// </summary>
        static string FindRoot(string dir) =>
            File.Exists(Path.Combine(dir, "database", "schema.sql")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));

        public static void Reset()
        {
            // RESTART IDENTITY restarts the tables' sequences, so the sample data's generated ids
            // come out the same on each reset; CASCADE lets each table be emptied despite foreign
            // keys.
            Execute("DO $$ DECLARE t text; BEGIN FOR t IN SELECT quote_ident(tablename) FROM pg_tables WHERE schemaname = current_schema() " +
                    "LOOP EXECUTE 'TRUNCATE ' || t || ' RESTART IDENTITY CASCADE'; END LOOP; END $$");
            Execute(File.ReadAllText(Path.Combine(Root, "database", "sample-data.sql")));
            File.Copy(Path.Combine(Root, "stubs", "mingle", "records.xml"), MingleRecords, true);
        }

        public static void Execute(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["EInvoiceConnection"].ConnectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("p" + i, values[i]);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>Makes DateTime.Now read the given local hour, as TZ does for a run.</summary>
        public static void AtLocalHour(int hour)
        {
            // Etc/GMT names carry the sign reversed, so Etc/GMT+6 is six hours behind UTC. At 09
            // UTC, hour 3 gives offset 6 and local time 03; at 01 UTC, hour 20 gives -19, folded
            // to +5, and local 20.
            int offset = DateTime.UtcNow.Hour - hour;
            offset = offset > 12 ? offset - 24 : offset < -12 ? offset + 24 : offset;
            Environment.SetEnvironmentVariable("TZ", "Etc/GMT" + (offset >= 0 ? "+" : "") + offset);
            // Without this, TimeZoneInfo.Local and DateTime.Now would keep the zone read before TZ
            // changed.
            TimeZoneInfo.ClearCachedData();
        }

        public static string NewInvoiceNumber() => "BTB" + new Random().Next(10000000, 99999999);
    }
}
