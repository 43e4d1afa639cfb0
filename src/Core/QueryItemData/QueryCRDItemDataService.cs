/*
 * Fills a table with consolidation item data split by dimension members. It reuses the
 * consolidation query for one data type and an optional company, adds the dimension joins on the
 * entry, and runs it.
 */
using System.Collections.Generic;
using Kingdee.BOS;

namespace IxbeNo.FIN.CR.App.Core.QueryItemData
{
    /// <summary>
    /// 合并报表动态项目数据查询：按维度（T_CR_DYNAMICDIMEDATA）罗列
    /// </summary>
    public class QueryCRDItemDataService
    {
        private readonly QueryCRDItemDataParams _queryParams;

        public QueryCRDItemDataService(QueryCRDItemDataParams queryParams)
        {
            _queryParams = queryParams;
        }

        /// <summary>
        /// 建中间表 tableName 并写入；isDropTable 时先删除同名表
        /// </summary>
        public void QueryDItemDataToTmpTable(Context ctx, string tableName, bool isDropTable)
        {
            // A CompanyId of 0 becomes null, which CreateQuery treats as all companies; an
            // ItemDataTypeId of 0 is removed in AddItemData, so every type is read.
            ItemDataQuery query = QueryCRItemDataService.CreateQuery(ctx, _queryParams, new List<long> { _queryParams.ItemDataTypeId },
                _queryParams.ScopeTypeId, _queryParams.ScopeId, _queryParams.CompanyId != 0 ? new List<long> { _queryParams.CompanyId } : null);
            query.AddDimensions(_queryParams, "T_CR_DYNAMICDIMEDATA", "T2.FENTRYID");
            query.Run(ctx, tableName, isDropTable);
        }
    }
}
