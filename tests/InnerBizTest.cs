/*
 * Runs the internal-business report with a ReportManageInfo opening parameter and compares its
 * whole output, including the title and column header. Filter takes the scope id and a raw list of
 * item choices. With scope −1, the rows come from the organisations in T_SEC_USERORG.
 */
using Xunit;

namespace ReportTests
{
    public class InnerBizTest
    {
        /// <summary>Companies 101 and 102 eliminate against each other, 103 against 102; 103's report 33 is not audited; entry 41 also holds a zero.</summary>
        private const string Rows = Db.MasterData + @"
INSERT INTO T_CR_DYNAMICRPT VALUES (31,31,1,10,101,2024,3,1,1,1,31),(32,32,1,10,102,2024,3,1,1,1,31),(33,33,1,10,103,2024,3,1,1,1,31),
    (34,34,1,10,101,2024,3,1,1,1,17),(35,35,1,10,101,2024,3,1,1,1,31),(36,36,1,10,103,2024,3,1,1,1,31);
INSERT INTO T_CR_RPTREPORTINFO VALUES (31,'C'),(32,'C'),(33,'A'),(34,'C'),(35,'C'),(36,'C');
INSERT INTO T_CR_DYNAMICENTRY VALUES (41,31,1,2),(42,32,1,2),(43,33,1,2),(44,36,1,2),(45,34,1,2),(46,35,2,2);
INSERT INTO T_CR_DYNAMICDIMEDATA VALUES (41,1,102,'ORG02','分公司'),(42,2,101,'ORG01','总公司'),(43,1,101,'ORG01','总公司'),
    (44,1,102,'ORG02','分公司'),(45,1,102,'ORG02','分公司'),(46,1,102,'ORG02','分公司');
INSERT INTO T_CR_DYNAMICITEMDATA VALUES (41,1001,1,500),(41,1002,1,0),(42,1001,1,-500),(43,1001,1,300),(44,1002,1,70),(45,1001,1,1),(46,1001,1,2);
INSERT INTO T_CR_SCOPETYPECOMPANY VALUES (1,1,101),(1,1,102),(1,1,103),(1,2,103);
INSERT INTO T_SEC_USERORG VALUES (103);";

        /// <summary>
        /// This is the header line printed after the report's class name; expected cells follow
        /// this order.
        /// </summary>
        private const string Columns = "fid\tfyear\tfperiod\tfcycleid\tfcurrencyid\tfamountdigits\tfcurrencynumber\tfcurrencyname\tfcurrencyunitid\tfcurrencyunitname\tfcompanyid\tfcompanynumber\tfcompanyname\tfscopetypeid\tfscopeid\tfdimensionid\tfrelatecompanyid\tfrelatecompanynumber\tfrelatecompanyname\tfitemid\tfitemnumber\tfitemname\tfitemvalue\tfitemdatatypeid\tfitemdatatypenumber\tfitemdatatypename\tfidentityid";

        /// <summary>
        /// These cells hold year, period, cycle, currency id, amount digits, currency code and
        /// name, and unit id and name.
        /// </summary>
        private const string Period = "2024\t3\t1\t1\t2\tCNY\t人民币\t1\t元\t";

        private static string Filter(int scopeId, string items)
        {
            return @"{ ""CustomFilter"": { ""CurrentOrgID"": """", ""RelateOrgID"": """", ""CurrencyID_ID"": 0, ""EntityTo"": [" + items + @"] },
                ""OpenParameter"": { ""ReportManageInfo"": { ""ScopeTypeID"": 1, ""ScopeID"": " + scopeId + @", ""ReportCycle"": 1, ""CurrentYear"": 2024,
                ""CurrentPeriod"": 3, ""Version"": 1 }, ""ElimTypeID"": 1, ""TransTypeID"": 2 } }";
        }

        [Fact]
        public void ListsAuditedNonZeroEliminationsOfTheSchemesCompaniesByCompany()
        {
            Db.Load(Rows);
            // An empty EntityTo lists every item.
            string[] all = Db.Run("InnerBizService", Filter(10, ""));
            string[] chosen = Db.Run("InnerBizService", Filter(10, @"{ ""ItemIDTo_ID"": 1002 }"));

            // This comparison is unsorted, so rows must come by company (101, 102, 103), and the
            // last cell numbers them from 1. Absent are entry 41's zero 1002 value, report 33
            // marked A rather than C, report 34 of kind 17, and entry 46, whose third value is 2
            // rather than 1.
            Assert.Equal(new[]
            {
                "InnerBizService", Columns,
                "31\t" + Period + "101\tORG01\t总公司\t1\t10\t1\t102\tORG02\t分公司\t1001\t1001\t营业收入\t500.00\t1\tJE\t金额\t1",
                "32\t" + Period + "102\tORG02\t分公司\t1\t10\t2\t101\tORG01\t总公司\t1001\t1001\t营业收入\t-500.00\t1\tJE\t金额\t2",
                "36\t" + Period + "103\tORG03\t子公司\t1\t10\t1\t102\tORG02\t分公司\t1002\t1002\t营业成本\t70.00\t1\tJE\t金额\t3"
            }, all);
            // Choosing item 1002 leaves report 36 alone and numbers it 1, so the numbering follows
            // the result and not the stored data.
            Assert.Equal(new[] { "36\t" + Period + "103\tORG03\t子公司\t1\t10\t1\t102\tORG02\t分公司\t1002\t1002\t营业成本\t70.00\t1\tJE\t金额\t1" }, chosen[2..]);
        }

        [Fact]
        public void WithoutAScopeTheUsersOrganisationsDecide()
        {
            Db.Load(Rows);
            // Scope −1 with user organisation 103 gives only 103's row.
            string[] lines = Db.Run("InnerBizService", Filter(-1, ""));
            Db.Load(Rows + "DELETE FROM T_SEC_USERORG;");
            string[] none = Db.Run("InnerBizService", Filter(-1, ""));

            Assert.Equal(new[] { "36\t" + Period + "103\tORG03\t子公司\t1\t10\t1\t102\tORG02\t分公司\t1002\t1002\t营业成本\t70.00\t1\tJE\t金额\t1" }, lines[2..]);
            // With no user organisations, only the title and header remain.
            Assert.Equal(2, none.Length);
        }
    }
}
