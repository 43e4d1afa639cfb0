/*
 * Fills an intermediate table with management item data summed by the requested filters.
 * CreateQuery picks the item data table for the start year, joins it to report headers and name
 * tables, and adds accounting system and organization columns. It hands item, period and amounts
 * to AddItemData, then adds report type, system, organization, policy and optional profit center
 * filters. It returns the table name so the dimension service can find the matching dimension
 * table.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.KDSReportEntity.BusinessClass;

namespace IxbeNo.FIN.CR.App.Core.QueryItemData
{
    /// <summary>
    /// 管理报表项目数据查询：按条件汇总管理报表项目数据到中间表
    /// </summary>
    public class QueryKDSItemDataService
    {
        private readonly QueryKDSItemDataParams _queryParams;

        public QueryKDSItemDataService(QueryKDSItemDataParams queryParams)
        {
            _queryParams = queryParams;
        }

        /// <summary>
        /// 建中间表 tableName 并写入；joinSql、whereSql 为附加的关联和条件（可为空）
        /// </summary>
        public void QueryItemDataToTmpTable(Context ctx, string tableName, string joinSql, string whereSql)
        {
            // Profit centers are passed only for profit queries, and null skips their columns and
            // filter; the table name output is discarded here.
            ItemDataQuery query = CreateQuery(ctx, _queryParams, _queryParams.ItemDataTypeIds, _queryParams.AcctSystemId, _queryParams.OrgId,
                _queryParams.AcctPolicyId, _queryParams.IsProfitQuery ? _queryParams.ProfitCenterIds : null, out _);
            // The caller's extra join and condition go last, and null or blank text adds no
            // condition.
            query.Join(joinSql);
            query.Where(whereSql);
            query.Run(ctx, tableName);
        }

        /// <summary>
        /// 管理报表项目数据（T_KDS_RPT 及项目数据表）的查询；profitCenterIds 不为空时按利润中心取数；
        /// itemDataTable 带回项目数据表名
        /// </summary>
        internal static ItemDataQuery CreateQuery(Context ctx, QueryItemDataBaseParams queryParams, IEnumerable<long> itemDataTypeIds,
            long acctSystemId, long orgId, long acctPolicyId, List<long> profitCenterIds, out string itemDataTable)
        {
            // Rows come only from the table chosen for StartYear, whatever EndYear is.
            string version = ServiceFactory.GetKDSCommonService(ctx).GetItemDataFiledYear(ctx, queryParams.StartYear);
            itemDataTable = new ItemDataFileTableModel(version).KDS_RptItemData;
            // Item rows must match a report header through the inner join, while names come from
            // left joins and may be null.
            ItemDataQuery query = new ItemDataQuery(ctx, itemDataTable + @" A INNER JOIN T_KDS_RPT R ON R.FRPTID=A.FRPTID
                LEFT JOIN T_ORG_ACCOUNTSYSTEM ACS ON ACS.FACCTSYSTEMID=R.FACCTSYSTEMID
                LEFT JOIN T_ORG_ACCOUNTSYSTEM_L ACSL ON ACSL.FACCTSYSTEMID=R.FACCTSYSTEMID AND ACSL.FLOCALEID=@FLOCALEID
                LEFT JOIN T_ORG_ORGANIZATIONS ORG ON ORG.FORGID=R.FORGID
                LEFT JOIN T_ORG_ORGANIZATIONS_L ORGL ON ORGL.FORGID=R.FORGID AND ORGL.FLOCALEID=@FLOCALEID");
            query.AddColumn("FAcctSystemNumber", "NVARCHAR(255)", "ACS.FNUMBER");
            query.AddColumn("FAcctSystemName", "NVARCHAR(255)", "ACSL.FNAME");
            query.AddColumn("FOrgNumber", "NVARCHAR(255)", "ORG.FNUMBER");
            query.AddColumn("FOrgName", "NVARCHAR(255)", "ORGL.FNAME");
            query.AddItemData(queryParams, itemDataTypeIds, "A.FRPTITEMID", "A.FITEMDATATYPEID", "A.FAMOUNT",
                "A.FCYCLEID", "A.FYEAR", "A.FPERIOD", "A.FCURRENCYID", "A.FCURRUNITID");
            // Always applied, so an empty report type list yields no rows.
            query.WhereIn("R.FRPTTYPE", "@FRPTTYPE", queryParams.RptTypeList.Select(type => (long)type));
            if (acctSystemId != 0)
            {
                query.Where("R.FACCTSYSTEMID=@FACCTSYSTEMID", "@FACCTSYSTEMID", KDDbType.Int64, acctSystemId);
            }
            if (orgId != 0)
            {
                query.Where("R.FORGID=@FORGID", "@FORGID", KDDbType.Int64, orgId);
            }
            if (acctPolicyId != 0)
            {
                query.Where("R.FACCTPOLICYID=@FACCTPOLICYID", "@FACCTPOLICYID", KDDbType.Int64, acctPolicyId);
            }
            // Null skips profit centers entirely, while an empty list keeps the columns but its IN
            // filter matches nothing.
            if (profitCenterIds != null)
            {
                query.Join(@"LEFT JOIN T_BD_PROFITCENTER PC ON PC.FPROFITCENTERID=A.FPROFITCENTERID
                    LEFT JOIN T_BD_PROFITCENTER_L PCL ON PCL.FPROFITCENTERID=A.FPROFITCENTERID AND PCL.FLOCALEID=@FLOCALEID");
                // Added after AddItemData, so these columns come last in the table and also split
                // the sums per profit center.
                query.AddColumn("FProfitCenterNumber", "NVARCHAR(255)", "PC.FNUMBER");
                query.AddColumn("FProfitCenterName", "NVARCHAR(255)", "PCL.FNAME");
                query.WhereIn("A.FPROFITCENTERID", "@FPROFITCENTERID", profitCenterIds);
            }
            return query;
        }
    }
}
