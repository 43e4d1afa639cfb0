/*
 * Runs the consolidation dynamic-item list over CRItemDataListTest's rows plus department and
 * product members. The same filter is sent once without and once with a company, and the test
 * checks which entries the dimension ranges and the company choice let through.
 */
using Xunit;

namespace ReportTests
{
    public class CRDItemDataListTest
    {
        /// <summary>
        /// Entries 21 to 25 each hang one item 2001 value on reports 1, 1, 2, 5 and 3. Entry 22 is
        /// in D05, outside both department ranges. Entry 25 is on report 3, of data kind 15, and
        /// appears in no expected row.
        /// </summary>
        private const string Rows = CRItemDataListTest.Rows + @"
INSERT INTO T_CR_DYNAMICENTRY VALUES (21,1,0,0),(22,1,0,0),(23,2,0,0),(24,5,0,0),(25,3,0,0);
INSERT INTO T_CR_DYNAMICITEMDATA VALUES (21,2001,1,11),(22,2001,1,22),(23,2001,1,33),(24,2001,1,44),(25,2001,1,55);
INSERT INTO T_CR_DYNAMICDIMEDATA VALUES (21,11,0,'D01','销售部'),(21,12,0,'P01','产品A'),(22,11,0,'D05','行政部'),(22,12,0,'P01','产品A'),
    (23,11,0,'D02','采购部'),(23,12,0,'P02','产品B'),(24,11,0,'D01','销售部'),(24,12,0,'P01','产品A'),(25,11,0,'D01','销售部'),(25,12,0,'P01','产品A');";

        /// <summary>Departments D01 or D02 to D03 (two grid rows), every product.</summary>
        private const string Filter = @"""ScopeTypeId_Id"": 1, ""ScopeId_Id"": 10, ""RptCycleId"": 1, ""YearFrom"": 2024, ""YearTo"": 2024,
            ""PeriodFrom"": 1, ""PeriodTo"": 3, ""CurrencyId_Id"": 1, ""ItemDataTypeId_Id"": 0, ""FlexItemEntity"": [
            { ""RptDemsion"": { ""Id"": 11, ""Number"": ""DEP"", ""Name"": ""部门"", ""BaseDataType"": { ""Number"": ""BD_DEP"", ""Name"": ""部门"" } }, ""DemsionFrom"": ""D01"", ""DemsionTo"": ""D01"" },
            { ""RptDemsion"": { ""Id"": 12, ""Number"": ""PRD"", ""Name"": ""产品"", ""BaseDataType"": { ""Number"": ""BD_PRD"", ""Name"": ""产品"" } }, ""DemsionFrom"": """", ""DemsionTo"": """" },
            { ""RptDemsion"": { ""Id"": 11, ""Number"": ""DEP"", ""Name"": ""部门"", ""BaseDataType"": { ""Number"": ""BD_DEP"", ""Name"": ""部门"" } }, ""DemsionFrom"": ""D02"", ""DemsionTo"": ""D03"" } ]";

        /// <summary>
        /// This is the shared middle of each expected row, from item code through data type,
        /// between the dimension cells and the amount.
        /// </summary>
        private const string Item = "\t2001\t部门收入\t月\t2024\t1\tCNY\t人民币\t元\t金额\t";

        [Fact]
        public void ListsDynamicItemsOfIndividualSummedAndEliminationDataByDimension()
        {
            Db.Load(Rows);
            string[] all = Db.Run("CRDItemDataListService", "{ \"CustomFilter\": { " + Filter + " } }");
            // Adding CompanyId 102 keeps only entry 23, which hangs on company 102's report 2.
            string[] chosen = Db.Run("CRDItemDataListService", "{ \"CustomFilter\": { " + Filter + @", ""CompanyId"": { ""Id"": 102 } } }");

            // Each dimension adds a name and a code column after the empty 项目维度 cell, with
            // department first as in the grid.
            Assert.Equal("合并方案\t合并范围\t公司编码\t公司名称\t项目维度\t部门名称\t部门编码\t产品名称\t产品编码\t报表项目编码\t报表项目名称\t报表周期\t年度\t期间\t币别代码\t币别名称\t金额单位\t项目数据类型\t金额\t数量", all[1]);
            // The total is 11 + 44 + 33 = 88, with quantity 0. The 44 comes from report 5, of data
            // kind 31.
            Assert.Equal(new[]
            {
                "Total" + new string('\t', 18) + "88\t0",
                "合并方案一\t合并范围A\tORG01\t总公司\t\t销售部\tD01\t产品A\tP01" + Item + "11.00\t",
                "合并方案一\t合并范围A\tORG01\t总公司\t\t销售部\tD01\t产品A\tP01" + Item + "44.00\t",
                "合并方案一\t合并范围A\tORG02\t分公司\t\t采购部\tD02\t产品B\tP02" + Item + "33.00\t"
            }, Db.Sorted(all, 2));
            Assert.Equal("合并方案一\t合并范围A\tORG02\t分公司\t\t采购部\tD02\t产品B\tP02" + Item + "33.00\t", chosen[2]);
            // The output has a title, a header, one row and the total line.
            Assert.Equal(4, chosen.Length);
        }
    }
}
