using System;
using System.IO;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using ReportExample;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReportTests
{
    /// <summary>
    /// The tests share one database: each test reloads the schema, puts in its rows and runs reports through the example's host.
    /// </summary>
    public static class Db
    {
        private static readonly string Schema = File.ReadAllText(Path.Combine(FindRoot(), "db", "schema.sql"));

        public static void Load(string rows)
        {
            DBUtils.Execute(new Context(), Schema + rows);
        }

        public static string[] Run(string className, string filterJson)
        {
            return Host.Run(className, filterJson).Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        private static string FindRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "db", "schema.sql")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }
    }
}
