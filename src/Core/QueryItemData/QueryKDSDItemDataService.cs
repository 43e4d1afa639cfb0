/*
 * Fills a table with management item data split by dimension members. It reuses the management
 * query for one data type and joins the dimension table whose name is the chosen item data table's
 * name plus DIME.
 */
using System.Collections.Generic;
using Kingdee.BOS;

namespace IxbeNo.FIN.CR.App.Core.QueryItemData
{
    /// <summary>
    /// 管理报表动态项目数据查询：按维度罗列，维度成员存于项目数据表旁的维度表（表名加 DIME）
    /// </summary>
    public class QueryKDSDItemDataService
    {
        private readonly QueryKDSDItemDataParams _queryParams;

        public QueryKDSDItemDataService(QueryKDSDItemDataParams queryParams)
        {
            _queryParams = queryParams;
        }

        /// <summary>
        /// 建中间表 tableName 并写入；isDropTable 时先删除同名表；joinSql、whereSql 为附加的关联和条件（可为空）
        /// </summary>
        public void QueryDItemDataToTmpTable(Context ctx, string tableName, bool isDropTable, string joinSql, string whereSql)
        {
            ItemDataQuery query = QueryKDSItemDataService.CreateQuery(ctx, _queryParams, new List<long> { _queryParams.ItemDataTypeId },
                _queryParams.AcctSystemId, _queryParams.OrgId, _queryParams.AcctPolicyId,
                _queryParams.IsProfitQuery ? _queryParams.ProfitCenterIds : null, out string itemDataTable);
            // The dimension joins are added before the caller's joinSql, so that text follows them
            // in the FROM clause.
            query.AddDimensions(_queryParams, itemDataTable + "DIME", "A.FENTRYID");
            query.Join(joinSql);
            query.Where(whereSql);
            query.Run(ctx, tableName, isDropTable);
        }
    }
}
