/*
 * Looks up profit center ids for an accounting system and an organization, by joining profit
 * centers to their profit system and filtering on both ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;

namespace IxbeNo.FIN.CR.App.Core
{
    /// <summary>
    /// 合并报表应用层公共函数
    /// </summary>
    public static class CRAppCoreCommonFunction
    {
        /// <summary>
        /// 核算体系、核算组织下利润中心体系的全部利润中心
        /// </summary>
        public static List<long> GetProfitCenterIdsByAcctSysAndOrg(Context ctx, long acctSystemId, long orgId)
        {
            // Both ids are bound as Int64 parameters, and a pair with no matching profit system
            // gives an empty list rather than null.
            return DBUtils.ExecuteDynamicObject(ctx, @"SELECT C.FPROFITCENTERID FROM T_BD_PROFITCENTER C
                INNER JOIN T_BD_PROFITSYSTEM S ON S.FPROFITSYSTEMID=C.FPROFITSYSTEMID WHERE S.FACCTSYSTEMID=@FACCTSYSTEMID AND S.FORGID=@FORGID",
                new SqlParam("@FACCTSYSTEMID", KDDbType.Int64, acctSystemId), new SqlParam("@FORGID", KDDbType.Int64, orgId))
                .Select(row => Convert.ToInt64(row["FPROFITCENTERID"])).ToList();
        }
    }
}
