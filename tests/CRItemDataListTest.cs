/*
 * Checks the consolidation item list's filtering by scheme, scope, period, company, data type and
 * data kind, and then the carry-forward service that copies forward items into later periods. The
 * first two tests go through Db.Run. The third calls RptItemForwardService directly and reads the
 * stored rows back with DBUtils. Each test reloads the database first, so rows written by
 * carry-forward stay out of the other tests.
 */
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using IxbeNo.FIN.CR.App.Core;
using Xunit;

namespace ReportTests
{
    public class CRItemDataListTest
    {
        /// <summary>Scheme 1, scope 10: companies 101 and 102, data kinds 17, 15 and 31; scheme 2 beside it. Item 1002 is carried forward.</summary>
        public const string Rows = Db.MasterData + @"
INSERT INTO T_CR_SCOPETYPE_L VALUES (1,2052,'合并方案一');
INSERT INTO T_CR_SCOPE_L VALUES (10,2052,'合并范围A');
INSERT INTO T_CR_DYNAMICRPT VALUES (1,1,1,10,101,2024,1,1,1,1,17),(2,2,1,10,102,2024,1,1,1,1,17),(3,3,1,10,101,2024,1,1,1,1,15),
    (4,4,1,10,102,2024,2,1,1,1,17),(5,5,1,10,101,2024,1,1,1,1,31),(6,6,2,20,101,2024,1,1,1,1,17),(7,7,1,10,103,2023,12,1,1,1,17);
INSERT INTO T_CR_DYNAMICENTRY VALUES (1,1,0,0),(2,2,0,0),(3,3,0,0),(4,4,0,0),(5,5,0,0),(6,6,0,0),(7,7,0,0);
INSERT INTO T_CR_DYNAMICITEMDATA VALUES (1,1001,1,100),(1,1002,1,60),(1,1002,2,5),(2,1001,1,200),(2,1002,1,50),(3,1001,1,300),
    (4,1002,1,80),(5,1001,1,-20),(6,1001,1,999),(6,1002,1,999),(7,1002,1,30);";

        /// <summary>
        /// The filter is scheme 1, scope 10, monthly, 2024 period 1 only. That drops report 4
        /// (period 2), report 7 (2023/12) and report 6 of scheme 2.
        /// </summary>
        private const string Filter = @"""ScopeTypeId_Id"": 1, ""ScopeId_Id"": 10, ""RptCycleId"": 1, ""YearFrom"": 2024, ""YearTo"": 2024,
            ""PeriodFrom"": 1, ""PeriodTo"": 1, ""CurrencyId_Id"": 1";

        private const string Scope = "合并方案一\t合并范围A\t";

        [Fact]
        public void ListsSummedConsolidatedAndIndividualDataOfAllOrTheChosenCompanies()
        {
            Db.Load(Rows);
            // Empty company and data type lists with RptType 0 still leave out report 5, of data
            // kind 31.
            string[] all = Db.Run("CRItemDataListService", @"{ ""CustomFilter"": { " + Filter + @", ""CompanyId"": [], ""ItemDataTypeIds"": [], ""RptType"": 0 } }");
            // Company 102, data type 1 and kind 17 leave only report 2's two amounts.
            string[] chosen = Db.Run("CRItemDataListService", @"{ ""CustomFilter"": { " + Filter + @", ""CompanyId"": [ { ""CompanyId_Id"": 102 } ],
                ""ItemDataTypeIds"": [ { ""ItemDataTypeIds_Id"": 1 } ], ""RptType"": 17 } }");

            Assert.Equal("合并方案\t合并范围\t公司编码\t公司名称\t数据种类\t报表项目编码\t报表项目名称\t报表周期\t年度\t期间\t币别代码\t币别名称\t金额单位\t项目数据类型\t金额\t数量", all[1]);
            // The total is 100 + 60 + 300 + 200 + 50 = 710 for amounts and 5 for quantity. Kind 17
            // prints as 个别数 and kind 15 as 合并数. Amounts carry two decimals, while the quantity
            // prints as 5.0.
            Assert.Equal(new[]
            {
                "Total" + new string('\t', 14) + "710\t5",
                Scope + "ORG01\t总公司\t个别数\t1001\t营业收入\t月\t2024\t1\tCNY\t人民币\t元\t金额\t100.00\t",
                Scope + "ORG01\t总公司\t个别数\t1002\t营业成本\t月\t2024\t1\tCNY\t人民币\t元\t数量\t\t5.0",
                Scope + "ORG01\t总公司\t个别数\t1002\t营业成本\t月\t2024\t1\tCNY\t人民币\t元\t金额\t60.00\t",
                Scope + "ORG01\t总公司\t合并数\t1001\t营业收入\t月\t2024\t1\tCNY\t人民币\t元\t金额\t300.00\t",
                Scope + "ORG02\t分公司\t个别数\t1001\t营业收入\t月\t2024\t1\tCNY\t人民币\t元\t金额\t200.00\t",
                Scope + "ORG02\t分公司\t个别数\t1002\t营业成本\t月\t2024\t1\tCNY\t人民币\t元\t金额\t50.00\t"
            }, Db.Sorted(all, 2));
            Assert.Equal(new[]
            {
                "Total" + new string('\t', 14) + "250\t0",
                Scope + "ORG02\t分公司\t个别数\t1001\t营业收入\t月\t2024\t1\tCNY\t人民币\t元\t金额\t200.00\t",
                Scope + "ORG02\t分公司\t个别数\t1002\t营业成本\t月\t2024\t1\tCNY\t人民币\t元\t金额\t50.00\t"
            }, Db.Sorted(chosen, 2));
        }

        [Fact]
        public void FromTheReportManagerTheQueriedPeriodHoldsForwardedValues()
        {
            Db.Load(Rows);
            // The filter's own scheme, scope, cycle and year match nothing seeded. The
            // ReportManageInfo takes their place and asks for 2024 period 3, which has no stored
            // rows.
            string[] lines = Db.Run("CRItemDataListService", @"{ ""CustomFilter"": { ""ScopeTypeId_Id"": 9, ""ScopeId_Id"": 9, ""RptCycleId"": 2,
                ""YearFrom"": 2000, ""YearTo"": 2000, ""PeriodFrom"": 1, ""PeriodTo"": 1, ""CurrencyId_Id"": 1, ""CompanyId"": [],
                ""ItemDataTypeIds"": [ { ""ItemDataTypeIds_Id"": 1 } ], ""RptType"": 17 },
                ""OpenParameter"": { ""ReportManageInfo"": { ""ScopeTypeID"": 1, ""ScopeID"": 10, ""ReportCycle"": 1, ""CurrentYear"": 2024, ""CurrentPeriod"": 3 } } }");

            // Opened this way, the list drops the scheme, scope, cycle, year and period columns.
            Assert.Equal("公司编码\t公司名称\t数据种类\t报表项目编码\t报表项目名称\t币别代码\t币别名称\t金额单位\t项目数据类型\t金额\t数量", lines[1]);
            // Forward item 1002 shows 60 from 101's period 1, 80 from 102's period 2 and 30 from
            // 103's 2023 period 12, for a total of 170. Data type 1 leaves out 101's quantity of
            // 5.
            Assert.Equal(new[]
            {
                "ORG01\t总公司\t个别数\t1002\t营业成本\tCNY\t人民币\t元\t金额\t60.00\t",
                "ORG02\t分公司\t个别数\t1002\t营业成本\tCNY\t人民币\t元\t金额\t80.00\t",
                "ORG03\t子公司\t个别数\t1002\t营业成本\tCNY\t人民币\t元\t金额\t30.00\t",
                "Total" + new string('\t', 9) + "170\t0"
            }, Db.Sorted(lines, 2));
        }

        [Fact]
        public void CarryForwardFillsOnlyForwardItemsAPeriodLacksOncePerPeriod()
        {
            Db.Load(Rows);
            Context ctx = new Context();
            // The second call with the same arguments must add nothing once each period holds its
            // values.
            new RptItemForwardService().ForwardEachPeriod(ctx, 1, 10, 1, 2024, 3, false);
            new RptItemForwardService().ForwardEachPeriod(ctx, 1, 10, 1, 2024, 3, false);

            // Reads back every 2024 value after period 1, ordered by the first five columns so the
            // sequence is fixed.
            var values = DBUtils.ExecuteDynamicObject(ctx, @"SELECT R.FCOMPANYID, R.FSCOPETYPEID, R.FPERIOD, D.FITEMID, D.FITEMDATATYPEID, D.FITEMVALUE
                FROM T_CR_DYNAMICRPT R INNER JOIN T_CR_DYNAMICENTRY E ON E.FID=R.FID INNER JOIN T_CR_DYNAMICITEMDATA D ON D.FENTRYID=E.FENTRYID
                WHERE R.FYEAR=2024 AND R.FPERIOD>1 ORDER BY 1,2,3,4,5").Select(r => string.Join(" ", r[0], r[1], r[2], r[3], r[4], r[5]));

            // Only item 1002 is copied, into periods 2 and 3 of scheme 1, with both amount and
            // quantity for 101. 102's own period 2 value of 80 appears once and is copied on into
            // period 3. 103's 30 comes over from 2023. Item 1001 and scheme 2's report 6 give no
            // rows.
            Assert.Equal(new[]
            {
                "101 1 2 1002 1 60", "101 1 2 1002 2 5", "101 1 3 1002 1 60", "101 1 3 1002 2 5",
                "102 1 2 1002 1 80", "102 1 3 1002 1 80",
                "103 1 2 1002 1 30", "103 1 3 1002 1 30"
            }, values);
        }
    }
}
