/*
 * Runs the profit-centre summary report over seeded rows of profit system 600 and checks its text
 * output in both layouts. Each test reloads the shared database through Db.Load and then calls
 * Db.Run with a request built by Filter. In that request, direction picks the layout, one flag
 * switches all three comparison columns and another switches both kinds of totals. Expected rows
 * go through Db.Sorted, so rows that tie in the report's own order still match.
 */
using System.Linq;
using Xunit;

namespace ReportTests
{
    public class AMBSummaryRptTest
    {
        /// <summary>Profit system 600: 事业部A (A1组, A2组) and 事业部B (B1组); leaves hold cost centres. Data of 2024/3, 2024/2 and 2023/3.</summary>
        private const string Centres = Db.MasterData + @"
INSERT INTO T_BD_PROFITSYSTEM VALUES (600,1,102);
INSERT INTO T_BD_PROFITSYSTEM_L VALUES (600,2052,'利润中心体系');
INSERT INTO T_BD_PROFITCENTER VALUES (610,'A',600,0),(611,'A1',600,610),(612,'A2',600,610),(620,'B',600,0),(621,'B1',600,620);
INSERT INTO T_BD_PROFITCENTER_L VALUES (610,2052,'事业部A'),(611,2052,'A1组'),(612,2052,'A2组'),(620,2052,'事业部B'),(621,2052,'B1组');
INSERT INTO T_BD_PROFITCBCENTER VALUES (611,9001),(612,9002),(621,9003);
INSERT INTO T_KDS_RPT VALUES (60,51,'S1',1,102,0),(61,1,'S1',1,102,0);";

        /// <summary>
        /// Report 60 holds the data on Sheet1. The 999 values sit on Sheet2 or in report 61 and
        /// reach no expected row. Periods 2024/2 and 2023/3 only feed the 上期 and 上年同期 columns.
        /// </summary>
        private const string Rows = Centres + @"
INSERT INTO T_KDS_RPTITEMDATA VALUES (601,60,'Sheet1',1,1001,1,611,2024,3,1,1,1,30),(602,60,'Sheet1',1,1001,1,612,2024,3,1,1,1,70),
    (603,60,'Sheet1',1,1001,1,621,2024,3,1,1,1,100),(604,60,'Sheet1',2,1002,1,611,2024,3,1,1,1,20),(605,60,'Sheet1',1,1001,1,611,2024,2,1,1,1,25),
    (606,60,'Sheet1',2,1002,1,612,2024,2,1,1,1,10),(607,60,'Sheet1',1,1001,1,611,2023,3,1,1,1,20),(608,60,'Sheet2',1,1001,1,611,2024,3,1,1,1,999),
    (609,61,'Sheet1',1,1001,1,611,2024,3,1,1,1,999);";

        /// <summary>
        /// Builds a request for sample S1, Sheet1, 2024 period 3 in system 600. Direction is
        /// written in as a number, and items is spliced raw into the RPTITEM array, so an empty
        /// string lists every item, as the first test shows.
        /// </summary>
        private static string Filter(int direction, bool compare, bool totals, string items = "")
        {
            return @"{ ""CustomFilter"": { ""PROFITSYSTEM"": { ""Id"": 600 }, ""PROFITSYSTEM_Id"": 600, ""SAMPLERPT"": { ""Name"": ""利润表模板"" },
                ""SAMPLERPT_Id"": ""S1"", ""TABLS"": ""Sheet1"", ""CYCLEID"": 1, ""RPTYEAR"": 2024, ""RPTPERIOD"": 3, ""CURRENCYID"": { ""Id"": 1, ""Name"": ""人民币"" },
                ""CURRENCYID_Id"": 1, ""AMOUNTUNIT"": 1, ""RPTITEM"": [" + items + @"], ""SAMEPERIOD"": " + Json(compare) + @", ""PREVIOUSPERIOD"": " + Json(compare) + @",
                ""PREVIOUSPERIODYEAR"": " + Json(compare) + @", ""SHOWSUBTOTAL"": " + Json(totals) + @", ""SHOWALLTOTAL"": " + Json(totals) + @",
                ""LEVELID"": 600, ""DIRECTION"": " + direction + " } }";
        }

        private static string Json(bool value)
        {
            // Gives lower-case JSON literals; bool.ToString would give True or False, which JSON
            // does not accept.
            return value ? "true" : "false";
        }

        /// <summary>
        /// These are the three centre cells of a leaf row: the path from the system through the
        /// division to the group, each cell starting with a space as the report prints it.
        /// </summary>
        private const string A1 = " 利润中心体系\t 事业部A\t A1组";
        private const string A2 = " 利润中心体系\t 事业部A\t A2组";
        private const string B1 = " 利润中心体系\t 事业部B\t B1组";

        [Fact]
        public void ColumnLayoutComparesEachCentreWithItsShareThePreviousPeriodAndTheYearBefore()
        {
            Db.Load(Rows);
            // Direction 1 asks for comparisons and no subtotals.
            string[] lines = Db.Run("AMBSummaryRptService", Filter(1, true, false));

            // Index 5 is left unchecked here; in the row layout it holds the columns list instead.
            Assert.Equal(new[] { "阿米巴汇总表", "FRPTSAMPLE: 利润表模板", "FTTITLEDATE: 2024年3期", "FCURRENCYID: 人民币", "rows: 序号 (frow), 报表项目 (FRPTSHOWNAME), 项目数据类型 (FTYPENAME)" }, lines[..5]);
            Assert.Equal("data: 本期 (famount), 同期比（%） (CURPERIODRATE), 上期 (PREPERIODDATA), 上期比（%） (PREPERIODRATE), 上年同期 (YEARDATA), 上年同期比（%） (YEARRATE)", lines[6]);
            Assert.Equal("序号\t报表项目\t项目数据类型\t利润中心\t利润中心\t利润中心\t本期\t同期比（%）\t上期\t上期比（%）\t上年同期\t上年同期比（%）", lines[7]);
            // A share is a centre's part of the item's current total: 30 of 200 income gives
            // 15.00. A ratio is (current − base) / base × 100, so A1 income gives (30 − 25) / 25 =
            // 20.00 and (30 − 20) / 20 = 50.00. A2 cost gives (0 − 10) / 10 = −100.00, and a zero
            // base prints 0.00. A2's cost row exists only because of its 2024/2 value.
            Assert.Equal(new[]
            {
                "1\t收入\t金额\t" + A1 + "\t30.00\t15.00\t25.00\t20.00\t20.00\t50.00",
                "1\t收入\t金额\t" + A2 + "\t70.00\t35.00\t0.00\t0.00\t0.00\t0.00",
                "1\t收入\t金额\t" + B1 + "\t100.00\t50.00\t0.00\t0.00\t0.00\t0.00",
                "2\t成本\t金额\t" + A1 + "\t20.00\t100.00\t0.00\t0.00\t0.00\t0.00",
                "2\t成本\t金额\t" + A2 + "\t0.00\t0.00\t10.00\t-100.00\t0.00\t0.00"
            }, Db.Sorted(lines, 8));
        }

        [Fact]
        public void SharesOfAnItemAddUpToAHundredAndOneItemMayBeChosen()
        {
            // One unit for each of the three centres gives an even three-way split that cannot
            // round to exactly 100.
            Db.Load(Centres + @"INSERT INTO T_KDS_RPTITEMDATA VALUES (601,60,'Sheet1',1,1001,1,611,2024,3,1,1,1,1),(602,60,'Sheet1',1,1001,1,612,2024,3,1,1,1,1),
                (603,60,'Sheet1',1,1001,1,621,2024,3,1,1,1,1),(604,60,'Sheet1',2,1002,1,611,2024,3,1,1,1,20);");
            // Item 1001 is chosen twice; the duplicate must neither add rows nor change the
            // shares.
            string[] lines = Db.Run("AMBSummaryRptService", Filter(1, true, false, @"{ ""RPTITEM_Id"": 1001 }, { ""RPTITEM_Id"": 1001 }"));

            // Cell 7 is the share: three centre cells follow the three item cells, and the current
            // amount sits at cell 6.
            string[] shares = lines.Skip(8).Select(line => line.Split('\t')[7]).OrderBy(share => share).ToArray();
            // The rounding remainder lands on one centre, so 33.33 + 33.33 + 33.34 adds up to
            // exactly 100.
            Assert.Equal(new[] { "33.33", "33.33", "33.34" }, shares);
            // Item 1002's cost row of 20 is dropped by the item choice.
            Assert.All(lines.Skip(8), line => Assert.StartsWith("1\t收入\t金额\t", line));
        }

        [Fact]
        public void RowLayoutAddsSubtotalsPerTreeLevelAndTotalsPerItem()
        {
            Db.Load(Rows);
            // Direction 0 puts the centre tree in the row header and asks for comparisons and both
            // kinds of totals.
            string[] lines = Db.Run("AMBSummaryRptService", Filter(0, true, true));

            Assert.Equal("columns: 报表项目 (FRPTSHOWNAME), 项目数据类型 (FTYPENAME)", lines[5]);
            Assert.Equal("利润中心\t利润中心\t利润中心\t报表项目\t项目数据类型\t本期\t同期比（%）\t上期\t上期比（%）\t上年同期\t上年同期比（%）", lines[7]);
            // A 小计 row adds up its children per item and recomputes the ratios from those sums.
            // For 事业部A income, 30 + 70 = 100, against 25 gives 300.00 and against 20 gives 400.00.
            // The system subtotal of 200 gives 700.00 and 900.00. Its share is of the item total,
            // so 100 of 200 = 50.00. The 合计 row repeats the system subtotal per item.
            Assert.Equal(new[]
            {
                A1 + "\t成本\t金额\t20.00\t100.00\t0.00\t0.00\t0.00\t0.00",
                A1 + "\t收入\t金额\t30.00\t15.00\t25.00\t20.00\t20.00\t50.00",
                A2 + "\t成本\t金额\t0.00\t0.00\t10.00\t-100.00\t0.00\t0.00",
                A2 + "\t收入\t金额\t70.00\t35.00\t0.00\t0.00\t0.00\t0.00",
                " 利润中心体系\t 事业部A\t小计\t成本\t金额\t20.00\t100.00\t10.00\t100.00\t0.00\t0.00",
                " 利润中心体系\t 事业部A\t小计\t收入\t金额\t100.00\t50.00\t25.00\t300.00\t20.00\t400.00",
                B1 + "\t收入\t金额\t100.00\t50.00\t0.00\t0.00\t0.00\t0.00",
                " 利润中心体系\t 事业部B\t小计\t收入\t金额\t100.00\t50.00\t0.00\t0.00\t0.00\t0.00",
                " 利润中心体系\t小计\t\t成本\t金额\t20.00\t100.00\t10.00\t100.00\t0.00\t0.00",
                " 利润中心体系\t小计\t\t收入\t金额\t200.00\t100.00\t25.00\t700.00\t20.00\t900.00",
                "合计\t\t\t成本\t金额\t20.00\t100.00\t10.00\t100.00\t0.00\t0.00",
                "合计\t\t\t收入\t金额\t200.00\t100.00\t25.00\t700.00\t20.00\t900.00"
            }, Db.Sorted(lines, 8));
        }

        [Fact]
        public void RowLayoutWithoutSubtotalsListsTheCentresOnly()
        {
            Db.Load(Rows);
            // With comparisons and totals off and only item 1002 chosen, A2's 1002 value, which
            // lies in 2024/2, gives no row.
            string[] lines = Db.Run("AMBSummaryRptService", Filter(0, false, false, @"{ ""RPTITEM_Id"": 1002 }"));

            // The data header lists only 本期 when no comparison is asked for.
            Assert.Equal(new[] { "data: 本期 (famount)", "利润中心\t利润中心\t利润中心\t报表项目\t项目数据类型\t本期", A1 + "\t成本\t金额\t20.00" }, lines[6..]);
        }
    }
}
