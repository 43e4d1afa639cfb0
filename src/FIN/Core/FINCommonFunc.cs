/*
 * Stores a list of ids in a freshly named temporary table and returns an IN or NOT IN condition on
 * the given field that selects from it, so the ids stay out of the SQL text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Util;
using IxbeNo.FIN.App.Core;

namespace IxbeNo.FIN.Core
{
    /// <summary>
    /// 财务公共函数
    /// </summary>
    public static class FINCommonFunc
    {
        /// <summary>
        /// 把 ids 写入新建的过滤临时表，返回 fieldName 属于（isNotIn 时不属于）这些 id 的条件，表名由 tableName 带回
        /// </summary>
        public static string CreateFilterTempTable(Context ctx, ref string tableName, List<string> ids, string fieldName, bool isNotIn)
        {
            tableName = CommonFunction.GetTempTableName(ctx);
            DBUtils.Execute(ctx, "CREATE TABLE " + tableName + " (FID INT)");
            // Each id goes through Convert.ToInt32, so a non-numeric or out-of-range id throws
            // before any row is inserted. An empty list leaves the table empty, so IN matches
            // nothing and NOT IN matches every row.
            DBUtils.Execute(ctx, "INSERT INTO " + tableName + " (FID) SELECT FID FROM " + StringUtils.GetSqlWithCardinality(ids.Count, "@FID") + " IDS",
                new SqlParam("@FID", KDDbType.udt_inttable, ids.Select(id => Convert.ToInt32(id)).ToArray()));
            return fieldName + (isNotIn ? " NOT IN " : " IN ") + "(SELECT FID FROM " + tableName + ")";
        }
    }
}
