/*
 * Checks the KPI value list: fixture rows are loaded, a JSON filter is passed, and the returned
 * tab-separated lines must match the expected listing exactly.
 */
using Xunit;

namespace ReportTests
{
    public class KpiValueListTest
    {
        /// <summary>
        /// Some rows are in 2023, accounting system 2 or period 4, so the filters must drop them in
        /// the first test.
        /// </summary>
        private const string Rows = @"
INSERT INTO T_ORG_ORGANIZATIONS_L VALUES (101,2052,'总公司'),(102,2052,'分公司');
INSERT INTO T_KDS_KPIDEFINITION VALUES (1,1,1),(2,0,0);
INSERT INTO T_KDS_KPIDEFINITION_L VALUES (1,2052,'毛利率'),(2,2052,'销售额');
INSERT INTO T_KDS_KPIPARAMSCHEME VALUES (11,101),(12,102);
INSERT INTO T_KPI_KPICALCULATEVALUELIST VALUES (1,11,1,2024,3,30),(1,12,1,2024,3,25.5),(2,11,1,2024,3,1000),(2,12,1,2024,3,2000),
    (2,12,1,2023,3,99),(1,11,2,2024,3,77),(1,11,1,2024,4,88);";

        [Fact]
        public void ListsKpisOfOrderOneAscendingThenTheOthersDescending()
        {
            Db.Load(Rows);
            string[] lines = Db.Run("KPIValueListService", @"{ ""CustomFilter"": { ""AcctSysID_id"": 1, ""Year"": 2024, ""Period"": 3,
                ""FORGEntity"": [ { ""FOrgID_id"": 101 }, { ""FOrgID_id"": 102 } ], ""FKPIEntity"": [] } }");

            // KPI 1's rows rise by value (25.50 before 30.00), while KPI 2's rows fall (2000
            // before 1000); values print with two decimals.
            Assert.Equal(new[]
            {
                "KPIValueListService",
                "KPI\t组织\t取数参数方案\t核算体系\t年\t期\tKPI值\t取值类型",
                "毛利率\t分公司\t12\t1\t2024\t3\t25.50\t%",
                "毛利率\t总公司\t11\t1\t2024\t3\t30.00\t%",
                "销售额\t分公司\t12\t1\t2024\t3\t2000.00\t ",
                "销售额\t总公司\t11\t1\t2024\t3\t1000.00\t "
            }, lines);
        }

        [Fact]
        public void OpenParameterReplacesAccountingSystemAndFirstKpiOrAddsIt()
        {
            Db.Load(Rows);
            // The filter asks for system 2 and KPI 2, but the open parameter overrides both to 1.
            string[] lines = Db.Run("KPIValueListService", @"{ ""CustomFilter"": { ""AcctSysID_id"": 2, ""Year"": 2024, ""Period"": 0,
                ""FORGEntity"": [ { ""FOrgID_id"": 101 } ], ""FKPIEntity"": [ { ""FKPIID"": { ""FORDER"": 0 }, ""FKPIID_id"": 2 } ] },
                ""OpenParameter"": { ""AcctSystemID"": 1, ""KPIID"": ""1"" } }");

            // Period 0 admits both period 3 and period 4 for the chosen organization.
            Assert.Equal(new[] { "毛利率\t总公司\t11\t1\t2024\t3\t30.00\t%", "毛利率\t总公司\t11\t1\t2024\t4\t88.00\t%" }, lines[2..]);

            // With an empty KPI list, the open parameter's KPI 2 is added as the only KPI.
            lines = Db.Run("KPIValueListService", @"{ ""CustomFilter"": { ""AcctSysID_id"": 1, ""Year"": 2024, ""Period"": 3,
                ""FORGEntity"": [ { ""FOrgID_id"": 102 } ], ""FKPIEntity"": [] }, ""OpenParameter"": { ""KPIID"": ""2"" } }");

            Assert.Equal(new[] { "销售额\t分公司\t12\t1\t2024\t3\t2000.00\t " }, lines[2..]);
        }
    }
}
