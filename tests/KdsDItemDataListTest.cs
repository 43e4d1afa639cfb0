/*
 * Runs the standard and the profit-centre dynamic-item lists over KdsItemDataListTest's rows plus
 * dimension members. The test checks that only entries whose members fall within the dimension
 * ranges come out, and that matching entries are summed per member combination.
 */
using Xunit;

namespace ReportTests
{
    public class KdsDItemDataListTest
    {
        /// <summary>
        /// Rows 21 to 25 sit on standard report 1, and rows 31 and 32 on report 2 with centres 501
        /// and 502. Row 7's 999 gets members D01 and P01, the same combination as row 21.
        /// </summary>
        private const string Rows = KdsItemDataListTest.Rows + @"
INSERT INTO T_KDS_RPTITEMDATA VALUES (21,1,'Sheet1',4,2001,1,0,2024,1,1,1,1,10),(22,1,'Sheet1',4,2001,1,0,2024,1,1,1,1,20),
    (23,1,'Sheet1',4,2001,1,0,2024,1,1,1,1,30),(24,1,'Sheet1',5,2002,1,0,2024,1,1,1,1,7),(25,1,'Sheet1',4,2001,1,0,2024,1,1,1,1,1),
    (31,2,'Sheet1',4,2001,1,501,2024,1,1,1,1,3),(32,2,'Sheet1',4,2001,1,502,2024,1,1,1,1,4);
INSERT INTO T_KDS_RPTITEMDATADIME VALUES (21,11,'D01','销售部'),(21,12,'P01','产品A'),(22,11,'D02','采购部'),(22,12,'P02','产品B'),
    (23,11,'D05','行政部'),(23,12,'P01','产品A'),(24,11,'D01','销售部'),(24,12,'P09','产品Z'),(25,11,'D03','生产部'),(25,12,'P01','产品A'),
    (31,11,'D01','销售部'),(31,12,'P01','产品A'),(32,11,'D01','销售部'),(32,12,'P01','产品A'),(7,11,'D01','销售部'),(7,12,'P01','产品A');";

        /// <summary>Products up to P05, departments D01 or D02 to D03 (two grid rows), a row without a dimension.</summary>
        private const string Dimensions = @"""FlexItemEntity"": [
            { ""RptDemsion"": { ""Id"": 12, ""Number"": ""PRD"", ""Name"": ""产品"", ""BaseDataType"": { ""Number"": ""BD_PRD"", ""Name"": ""产品"" } }, ""DemsionFrom"": """", ""DemsionTo"": ""P05"" },
            { ""RptDemsion"": { ""Id"": 11, ""Number"": ""DEP"", ""Name"": ""部门"", ""BaseDataType"": { ""Number"": ""BD_DEP"", ""Name"": ""部门"" } }, ""DemsionFrom"": ""D01"", ""DemsionTo"": ""D01"" },
            { ""RptDemsion"": null, ""DemsionFrom"": ""X"", ""DemsionTo"": ""Y"" },
            { ""RptDemsion"": { ""Id"": 11, ""Number"": ""DEP"", ""Name"": ""部门"", ""BaseDataType"": { ""Number"": ""BD_DEP"", ""Name"": ""部门"" } }, ""DemsionFrom"": ""D02"", ""DemsionTo"": ""D03"" } ]";

        private const string Company = "AS01\t管理核算体系\tORG01\t总公司\t";

        private const string Item = "\t2001\t部门收入\t月\t2024\t1\tCNY\t人民币\t元\t金额\t";

        [Fact]
        public void ListsDynamicItemsWhoseMembersFallInTheDimensionRanges()
        {
            Db.Load(Rows);
            // The request uses data type 1, the dimension grid and the shared company and period
            // filter.
            string[] lines = Db.Run("KDSDItemDataListService", @"{ ""CustomFilter"": { " + KdsItemDataListTest.Filter + @", ""ItemDataTypeId_Id"": 1, " + Dimensions + " } }");

            // The product columns precede the department ones, in grid order.
            Assert.Equal("核算体系编码\t核算体系名称\t核算组织编码\t核算组织名称\t项目维度\t产品名称\t产品编码\t部门名称\t部门编码\t报表项目编码\t报表项目名称\t报表周期\t年度\t期间\t币别代码\t币别名称\t金额单位\t项目数据类型\t金额\t数量", lines[1]);
            // D01/P01 adds row 21's 10 and row 7's 999 into 1009. Rows 22 (D02) and 25 (D03) fall
            // in the second department range, while row 23 (D05) falls in none. Row 24, with
            // product P09 beyond P05, is absent. The null-dimension row restricts nothing. The
            // total is 1 + 1009 + 20 = 1030.
            Assert.Equal(new[]
            {
                Company + "\t产品A\tP01\t生产部\tD03" + Item + "1.00\t",
                Company + "\t产品A\tP01\t销售部\tD01" + Item + "1009.00\t",
                Company + "\t产品B\tP02\t采购部\tD02" + Item + "20.00\t",
                "Total" + new string('\t', 18) + "1030\t0"
            }, Db.Sorted(lines, 2));
        }

        [Fact]
        public void ProfitCentreVariantListsDynamicItemsOfEveryOrTheChosenCentre()
        {
            Db.Load(Rows);
            string filter = KdsItemDataListTest.Filter + @", ""ItemDataTypeId_Id"": 1, " + Dimensions;
            // The profit-centre variant lists only report 2's rows 31 and 32.
            string[] all = Db.Run("AMBDItemDataListService", "{ \"CustomFilter\": { " + filter + " } }");
            string[] chosen = Db.Run("AMBDItemDataListService", "{ \"CustomFilter\": { " + filter + @", ""ProfitCenterId"": { ""Id"": 501 }, ""ProfitCenterId_Id"": 501 } }");

            // Centre code and name add two cells, so 20 tabs precede the total 3 + 4 = 7.
            Assert.Equal(new[]
            {
                Company + "PC01\t华东中心\t\t产品A\tP01\t销售部\tD01" + Item + "3.00\t",
                Company + "PC02\t华南中心\t\t产品A\tP01\t销售部\tD01" + Item + "4.00\t",
                "Total" + new string('\t', 20) + "7\t0"
            }, Db.Sorted(all, 2));
            Assert.Equal(Company + "PC01\t华东中心\t\t产品A\tP01\t销售部\tD01" + Item + "3.00\t", chosen[2]);
            // The output has a title, a header, one row and the total line.
            Assert.Equal(4, chosen.Length);
        }
    }
}
