/*
 * Fills an intermediate table with consolidation item data summed by the requested filters.
 * CreateQuery builds the shared query over report headers, entries and item values. It adds the
 * scope type, scope, company and report type columns and filters, and hands the item, period and
 * amount part to AddItemData. The dimension service reuses CreateQuery before adding its own
 * joins.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;

namespace IxbeNo.FIN.CR.App.Core.QueryItemData
{
    /// <summary>
    /// 合并报表项目数据查询：按条件汇总合并报表项目数据到中间表
    /// </summary>
    public class QueryCRItemDataService
    {
        private readonly QueryCRItemDataParams _queryParams;

        public QueryCRItemDataService(QueryCRItemDataParams queryParams)
        {
            _queryParams = queryParams;
        }

        public void QueryItemDataToTmpTable(Context ctx, string tableName)
        {
            CreateQuery(ctx, _queryParams, _queryParams.ItemDataTypeIds, _queryParams.ScopeTypeId, _queryParams.ScopeId, _queryParams.CompanyId).Run(ctx, tableName);
        }

        /// <summary>
        /// 合并报表项目数据（T_CR_DYNAMICRPT、T_CR_DYNAMICENTRY、T_CR_DYNAMICITEMDATA）的查询；companyIds 为空时全部公司
        /// </summary>
        internal static ItemDataQuery CreateQuery(Context ctx, QueryItemDataBaseParams queryParams, IEnumerable<long> itemDataTypeIds,
            long scopeTypeId, long scopeId, List<long> companyIds)
        {
            // Reports, entries and item values are inner-joined, so only rows present in all three
            // count, while names come from left joins and may be null.
            ItemDataQuery query = new ItemDataQuery(ctx, @"T_CR_DYNAMICRPT T1 INNER JOIN T_CR_DYNAMICENTRY T2 ON T2.FID=T1.FID
                INNER JOIN T_CR_DYNAMICITEMDATA T4 ON T4.FENTRYID=T2.FENTRYID
                LEFT JOIN T_CR_SCOPETYPE_L STL ON STL.FSCOPETYPEID=T1.FSCOPETYPEID AND STL.FLOCALEID=@FLOCALEID
                LEFT JOIN T_CR_SCOPE_L SL ON SL.FSCOPEID=T1.FSCOPEID AND SL.FLOCALEID=@FLOCALEID
                LEFT JOIN T_ORG_ORGANIZATIONS ORG ON ORG.FORGID=T1.FCOMPANYID
                LEFT JOIN T_ORG_ORGANIZATIONS_L ORGL ON ORGL.FORGID=T1.FCOMPANYID AND ORGL.FLOCALEID=@FLOCALEID");
            query.AddColumn("FScopeType", "NVARCHAR(255)", "STL.FNAME");
            query.AddColumn("FScope", "NVARCHAR(255)", "SL.FNAME");
            query.AddColumn("FCompanyNumber", "NVARCHAR(255)", "ORG.FNUMBER");
            query.AddColumn("FCompanyName", "NVARCHAR(255)", "ORGL.FNAME");
            query.AddColumn("FRptType", "INT", "T1.FRPTTYPE");
            // A null type list becomes empty, which AddItemData treats as no type filter.
            query.AddItemData(queryParams, itemDataTypeIds ?? new List<long>(), "T4.FITEMID", "T4.FITEMDATATYPEID", "T4.FITEMVALUE",
                "T1.FCYCLEID", "T1.FYEAR", "T1.FPERIOD", "T1.FCURRENCYID", "T1.FCURRENCYUNITID");
            // The report type filter is always applied, so RptTypeList must be set, and an empty
            // list matches nothing.
            query.WhereIn("T1.FRPTTYPE", "@FRPTTYPE", queryParams.RptTypeList.Select(type => (long)type));
            if (scopeTypeId != 0)
            {
                query.Where("T1.FSCOPETYPEID=@FSCOPETYPEID", "@FSCOPETYPEID", KDDbType.Int64, scopeTypeId);
            }
            if (scopeId != 0)
            {
                query.Where("T1.FSCOPEID=@FSCOPEID", "@FSCOPEID", KDDbType.Int64, scopeId);
            }
            // Null and empty lists both mean all companies.
            if (companyIds != null && companyIds.Count > 0)
            {
                query.WhereIn("T1.FCOMPANYID", "@FCOMPANYID", companyIds);
            }
            return query;
        }
    }
}
