/*
 * Filter settings for management queries: zero ids mean no filter, and profit center ids take
 * effect only with IsProfitQuery.
 */
using System.Collections.Generic;

namespace IxbeNo.FIN.CR.App.Core.QueryItemData
{
    /// <summary>
    /// 管理报表项目数据查询条件
    /// </summary>
    public class QueryKDSItemDataParams : QueryItemDataBaseParams
    {
        public long AcctSystemId { get; set; }

        public long OrgId { get; set; }

        public long AcctPolicyId { get; set; }

        /// <summary>
        /// 利润分析查询：按利润中心（ProfitCenterIds）取数
        /// </summary>
        public bool IsProfitQuery { get; set; }

        /// <summary>
        /// Used only with IsProfitQuery, and then an empty list matches no rows, unlike null.
        /// </summary>
        public List<long> ProfitCenterIds { get; set; }

        /// <summary>
        /// 项目数据类型，0 为不限
        /// </summary>
        public List<long> ItemDataTypeIds { get; set; }
    }

    /// <summary>
    /// 管理报表动态项目数据查询条件
    /// </summary>
    public class QueryKDSDItemDataParams : QueryDItemDataBaseParams
    {
        public long AcctSystemId { get; set; }

        public long OrgId { get; set; }

        public long AcctPolicyId { get; set; }

        public bool IsProfitQuery { get; set; }

        public List<long> ProfitCenterIds { get; set; }
    }
}
