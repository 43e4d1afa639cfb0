/*
 * Runs the fixed-item list and its profit-centre variant over report 1 (type 1) and report 2 (type
 * 51), checking the item, period, centre and data type filters and the total line. Rows and Filter
 * are public because KdsDItemDataListTest builds on them.
 */
using Xunit;

namespace ReportTests
{
    public class KdsItemDataListTest
    {
        /// <summary>Report 1 standard (type 1), report 2 profitability (51) with profit centres 501, 502 of accounting system 1 and organisation 101.</summary>
        public const string Rows = Db.MasterData + @"
INSERT INTO T_BD_PROFITSYSTEM VALUES (500,1,101);
INSERT INTO T_BD_PROFITCENTER VALUES (501,'PC01',500,0),(502,'PC02',500,0);
INSERT INTO T_BD_PROFITCENTER_L VALUES (501,2052,'华东中心'),(502,2052,'华南中心');
INSERT INTO T_KDS_RPT VALUES (1,1,'S1',1,101,0),(2,51,'S1',1,101,0);
INSERT INTO T_KDS_RPTITEMDATA VALUES (1,1,'Sheet1',1,1001,1,0,2024,1,1,1,1,100),(2,1,'Sheet1',1,1001,1,0,2024,2,1,1,1,150.5),
    (3,1,'Sheet1',2,1002,1,0,2024,1,1,1,1,60),(4,1,'Sheet1',2,1002,2,0,2024,1,1,1,1,12.5),(5,1,'Sheet1',3,1003,1,0,2024,1,1,1,1,999),
    (6,1,'Sheet1',1,1001,1,0,2024,3,1,1,1,999),(7,1,'Sheet1',4,2001,1,0,2024,1,1,1,1,999),
    (11,2,'Sheet1',1,1001,1,501,2024,1,1,1,1,40),(12,2,'Sheet1',1,1001,1,502,2024,1,1,1,1,60),(13,2,'Sheet1',1,1001,1,501,2024,1,1,1,1,5);";

        /// <summary>
        /// The filter is accounting system 1, organisation 101, monthly, 2024 periods 1 to 2, so
        /// row 6 of period 3 drops out.
        /// </summary>
        public const string Filter = @"""AcctSystemId_Id"": 1, ""OrgId_Id"": 101, ""RptCycleId"": 1, ""YearFrom"": 2024, ""YearTo"": 2024,
            ""PeriodFrom"": 1, ""PeriodTo"": 2, ""CurrencyId_Id"": 1";

        private const string Company = "AS01\t管理核算体系\tORG01\t总公司\t";

        [Fact]
        public void ListsFixedItemsInTheItemAndPeriodRangesWithMoneyAndQuantity()
        {
            Db.Load(Rows);
            // Items are bounded by number from 1001 to 1002, which leaves out the 999 values of
            // 1003 and dynamic item 2001.
            string[] lines = Db.Run("KDSItemDataListService", @"{ ""CustomFilter"": { " + Filter + @",
                ""RptItemFromId"": { ""Number"": ""1001"" }, ""RptItemToId"": { ""Number"": ""1002"" } } }");

            Assert.Equal("核算体系编码\t核算体系名称\t核算组织编码\t核算组织名称\t报表项目编码\t报表项目名称\t报表周期\t年度\t期间\t币别代码\t币别名称\t金额单位\t项目数据类型\t金额\t数量", lines[1]);
            // Item 1002's amount and quantity come out as separate rows, each filling only its own
            // cell. The totals are 100 + 150.5 + 60 = 310.5 and 12.5, printed without padding.
            Assert.Equal(new[]
            {
                Company + "1001\t营业收入\t月\t2024\t1\tCNY\t人民币\t元\t金额\t100.00\t",
                Company + "1001\t营业收入\t月\t2024\t2\tCNY\t人民币\t元\t金额\t150.50\t",
                Company + "1002\t营业成本\t月\t2024\t1\tCNY\t人民币\t元\t数量\t\t12.5",
                Company + "1002\t营业成本\t月\t2024\t1\tCNY\t人民币\t元\t金额\t60.00\t",
                "Total" + new string('\t', 13) + "310.5\t12.5"
            }, Db.Sorted(lines, 2));
        }

        [Fact]
        public void ProfitCentreVariantReadsProfitabilityDataOfEveryOrTheChosenCentre()
        {
            Db.Load(Rows);
            // Only report 2's profit-centre rows are listed; report 1's rows carry centre 0.
            string[] all = Db.Run("AMBItemDataListService", @"{ ""CustomFilter"": { " + Filter + @",
                ""ItemDataTypeId"": { ""DataType"": 1 }, ""ItemDataTypeId_Id"": 1 } }");
            string[] chosen = Db.Run("AMBItemDataListService", @"{ ""CustomFilter"": { " + Filter + @",
                ""ProfitCenterId"": { ""Id"": 502 }, ""ProfitCenterId_Id"": 502 } }");

            Assert.Equal("核算体系编码\t核算体系名称\t核算组织编码\t核算组织名称\t利润中心编码\t利润中心名称\t报表项目编码\t报表项目名称\t报表周期\t年度\t期间\t币别代码\t币别名称\t金额单位\t项目数据类型\t金额", all[1]);
            // Centre 501's rows 11 and 13 add up to 40 + 5 = 45. The total of 105 has no quantity
            // cell, matching a header without 数量.
            Assert.Equal(new[]
            {
                Company + "PC01\t华东中心\t1001\t营业收入\t月\t2024\t1\tCNY\t人民币\t元\t金额\t45.00",
                Company + "PC02\t华南中心\t1001\t营业收入\t月\t2024\t1\tCNY\t人民币\t元\t金额\t60.00",
                "Total" + new string('\t', 15) + "105"
            }, Db.Sorted(all, 2));
            // Without a data type in the filter, the row has one more trailing empty cell than the
            // first run's rows.
            Assert.Equal(Company + "PC02\t华南中心\t1001\t营业收入\t月\t2024\t1\tCNY\t人民币\t元\t金额\t60.00\t", chosen[2]);
            // The output has a title, a header, one row and the total line.
            Assert.Equal(4, chosen.Length);
        }
    }
}
