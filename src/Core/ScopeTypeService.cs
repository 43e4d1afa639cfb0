/*
 * Reads the company ids that belong to one version of a consolidation scope type from
 * T_CR_SCOPETYPECOMPANY, as rows with a single FCOMPANYID column.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm.DataEntity;

namespace IxbeNo.FIN.CR.App.Core
{
    /// <summary>
    /// 合并方案服务
    /// </summary>
    public class ScopeTypeService
    {
        /// <summary>
        /// 合并方案某版本下的公司（FCompanyId）
        /// </summary>
        public DynamicObjectCollection GetCompanyInScopeType(Context ctx, long scopeTypeId, int version)
        {
            return DBUtils.ExecuteDynamicObject(ctx, "SELECT FCOMPANYID FROM T_CR_SCOPETYPECOMPANY WHERE FSCOPETYPEID=@FSCOPETYPEID AND FVERSION=@FVERSION",
                new SqlParam("@FSCOPETYPEID", KDDbType.Int64, scopeTypeId), new SqlParam("@FVERSION", KDDbType.Int32, version));
        }
    }
}
