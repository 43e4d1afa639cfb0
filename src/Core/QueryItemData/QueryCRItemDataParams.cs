/*
 * Filter settings for consolidation queries: lists for the plain query and single values for the
 * dimension query, where zero scope ids mean no filter.
 */
using System.Collections.Generic;

namespace IxbeNo.FIN.CR.App.Core.QueryItemData
{
    /// <summary>
    /// 合并报表项目数据查询条件
    /// </summary>
    public class QueryCRItemDataParams : QueryItemDataBaseParams
    {
        public long ScopeTypeId { get; set; }

        public long ScopeId { get; set; }

        /// <summary>
        /// 公司，未设置为全部公司
        /// </summary>
        public List<long> CompanyId { get; set; }

        /// <summary>
        /// A null or empty list, or one holding only zeros, means no data-type filter.
        /// </summary>
        public List<long> ItemDataTypeIds { get; set; }
    }

    /// <summary>
    /// 合并报表动态项目数据查询条件
    /// </summary>
    public class QueryCRDItemDataParams : QueryDItemDataBaseParams
    {
        public long ScopeTypeId { get; set; }

        public long ScopeId { get; set; }

        /// <summary>
        /// 公司，0 为全部公司
        /// </summary>
        public long CompanyId { get; set; }
    }
}
