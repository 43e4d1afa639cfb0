/*
 * Static helpers for temporary tables and currency display formats. GetTempTableName makes a fresh
 * table name, the drop methods remove tables by name, and GetAmountDigits turns a currency's
 * FAMOUNTDIGITS into a number format string.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;

namespace IxbeNo.FIN.App.Core
{
    /// <summary>
    /// 公共函数：临时表、币别金额格式
    /// </summary>
    public static class CommonFunction
    {
        /// <summary>
        /// 取一个未使用的临时表名
        /// </summary>
        public static string GetTempTableName(Context ctx)
        {
            // The name is TMP plus the 32 uppercase hex digits of a new GUID, 35 characters with
            // no hyphens, so it can be used unquoted in SQL; the database is not checked.
            return "TMP" + Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        /// <summary>
        /// 删除临时表；表不存在或表名为空时不报错
        /// </summary>
        public static void DeleteTempTable(Context ctx, string tableName)
        {
            // Both single-name overloads pass ifExists as true, so a table that is not there
            // raises no error.
            DropTempTable(ctx, new List<string> { tableName }, true);
        }

        public static void DropTempTable(Context ctx, string tableName)
        {
            DropTempTable(ctx, new List<string> { tableName }, true);
        }

        /// <summary>
        /// 删除临时表；ifExists 为真时跳过不存在的表
        /// </summary>
        public static void DropTempTable(Context ctx, List<string> tableNames, bool ifExists)
        {
            foreach (string tableName in tableNames)
            {
                // Null or blank names are skipped, so no bare DROP TABLE statement is ever run.
                if (!string.IsNullOrWhiteSpace(tableName))
                {
                    DBUtils.Execute(ctx, (ifExists ? "DROP TABLE IF EXISTS " : "DROP TABLE ") + tableName);
                }
            }
        }

        /// <summary>
        /// 币别金额精度对应的数字格式，如 2 位小数为 #,##0.00
        /// </summary>
        public static string GetAmountDigits(Context ctx, long currencyId)
        {
            int digits = DBUtils.ExecuteScalar(ctx, "SELECT FAMOUNTDIGITS FROM T_BD_CURRENCY WHERE FCURRENCYID=@FCURRENCYID", 0,
                new SqlParam("@FCURRENCYID", KDDbType.Int64, currencyId));
            // digits 4 gives #,##0.0000. A currency that is not found reads as the default 0 and,
            // like any value of 0 or less, gives #,##0.
            return digits > 0 ? "#,##0." + new string('0', digits) : "#,##0";
        }
    }
}
