using System;
using System.IO;
using System.Linq;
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
        /// <summary>Master data most reports name: organisations, accounting system, items (2001, 2002 dynamic), types, currency, unit, cycles.</summary>
        public const string MasterData = @"
INSERT INTO T_ORG_ORGANIZATIONS VALUES (101,'ORG01'),(102,'ORG02'),(103,'ORG03');
INSERT INTO T_ORG_ORGANIZATIONS_L VALUES (101,2052,'总公司'),(102,2052,'分公司'),(103,2052,'子公司');
INSERT INTO T_ORG_ACCOUNTSYSTEM VALUES (1,'AS01');
INSERT INTO T_ORG_ACCOUNTSYSTEM_L VALUES (1,2052,'管理核算体系');
INSERT INTO T_BD_RPTITEM VALUES (1001,'1001',0,0),(1002,'1002',0,1),(1003,'1003',0,0),(2001,'2001',1,0),(2002,'2002',1,0);
INSERT INTO T_BD_RPTITEM_L VALUES (1001,2052,'营业收入','收入'),(1002,2052,'营业成本','成本'),(1003,2052,'管理费用','费用'),
    (2001,2052,'部门收入','部门收入'),(2002,2052,'部门费用','部门费用');
INSERT INTO T_BD_RPTITEMDATATYPE VALUES (1,'JE',1,0),(2,'SL',2,1);
INSERT INTO T_BD_RPTITEMDATATYPE_L VALUES (1,2052,'金额'),(2,2052,'数量');
INSERT INTO T_BD_CURRENCY VALUES (1,'CNY',2);
INSERT INTO T_BD_CURRENCY_L VALUES (1,2052,'人民币');
INSERT INTO T_BD_AMOUNTUNIT_L VALUES (1,2052,'元');
INSERT INTO T_BD_RPTCYCLE_L VALUES (1,2052,'月'),(2,2052,'季'),(3,2052,'年'),(4,2052,'日');";

        private static readonly string Schema = File.ReadAllText(Path.Combine(FindRoot(), "db", "schema.sql"));

        public static void Load(string rows)
        {
            DBUtils.Execute(new Context(), Schema + rows);
        }

        public static string[] Run(string className, string filterJson)
        {
            return Host.Run(className, filterJson).Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>The lines after the first skip ones, in an order of their own: rows that tie in the report's sort come in any order.</summary>
        public static string[] Sorted(string[] lines, int skip)
        {
            return lines.Skip(skip).OrderBy(line => line, StringComparer.Ordinal).ToArray();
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
