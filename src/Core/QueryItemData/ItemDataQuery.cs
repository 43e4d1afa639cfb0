/*
 * Assembles one INSERT … SELECT … GROUP BY statement and uses it to create and fill an
 * intermediate table. Callers build it in steps, and Run must come last. The constructor sets the
 * base FROM source, and AddColumn records each output column with its select expression. Join and
 * Where extend the FROM and WHERE texts while the parameter list grows alongside them. AddItemData
 * adds the shared item, period, currency and amount columns and filters, and AddDimensions adds
 * per-dimension member columns; the services choose the source tables and pass in their column
 * expressions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Util;
using IxbeNo.FIN.App.Core;
using IxbeNo.FIN.CR.Common.BusinessEntity;

namespace IxbeNo.FIN.CR.App.Core.QueryItemData
{
    /// <summary>
    /// 项目数据中间表的查询：建表，再按条件汇总写入；各项目数据查询服务在此之上加各自的来源、列和条件
    /// </summary>
    internal class ItemDataQuery
    {
        /// <summary>
        /// These three lists stay index-aligned: entry n of each holds the same column's
        /// definition, insert name and select expression.
        /// </summary>
        private readonly List<string> _columns = new List<string>();
        private readonly List<string> _fields = new List<string>();
        private readonly List<string> _selects = new List<string>();
        /// <summary>
        /// Every non-summed expression lands here, so each distinct combination of plain column
        /// values becomes one row with summed amounts.
        /// </summary>
        private readonly List<string> _groupBy = new List<string>();
        private readonly StringBuilder _from = new StringBuilder();
        /// <summary>
        /// Starts with 1=1 so every later condition can be appended with a leading AND.
        /// </summary>
        private readonly StringBuilder _where = new StringBuilder(" WHERE 1=1");
        private readonly List<SqlParam> _params = new List<SqlParam>();

        public ItemDataQuery(Context ctx, string from)
        {
            _from.Append(from);
            // The user's locale id feeds every name-table join that filters on FLOCALEID.
            _params.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID));
        }

        /// <summary>
        /// 中间表的一列及其取值；sum 为真时按其余列分组汇总
        /// </summary>
        public void AddColumn(string name, string type, string expression, bool sum = false)
        {
            _columns.Add(name + " " + type);
            _fields.Add(name);
            // For example, AddColumn("FYear", "INT", "T1.FYEAR") adds FYear INT, selects T1.FYEAR
            // and groups by it; with sum true the select becomes SUM(expression) and nothing is
            // grouped.
            _selects.Add(sum ? "SUM(" + expression + ")" : expression);
            if (!sum)
            {
                _groupBy.Add(expression);
            }
        }

        public void Join(string joinSql)
        {
            // The text follows everything joined so far, so a join may refer to aliases added
            // earlier; a null argument appends only a space.
            _from.Append(" ").Append(joinSql);
        }

        /// <summary>
        /// 追加条件；空条件不追加
        /// </summary>
        public void Where(string condition)
        {
            if (!string.IsNullOrWhiteSpace(condition))
            {
                _where.Append(" AND ").Append(condition);
            }
        }

        public void Where(string condition, string paramName, KDDbType dbType, object value)
        {
            // The parameter is added even when the condition text is blank.
            Where(condition);
            _params.Add(new SqlParam(paramName, dbType, value));
        }

        /// <summary>
        /// field 属于 ids
        /// </summary>
        public void WhereIn(string field, string paramName, IEnumerable<long> ids)
        {
            long[] values = ids.ToArray();
            // The ids are passed as one table-valued parameter and read through a subquery, so an
            // empty id list matches no rows.
            Where(field + " IN (SELECT FID FROM " + StringUtils.GetSqlWithCardinality(values.Length, paramName) + " IDS)", paramName, KDDbType.udt_inttable, values);
        }

        /// <summary>
        /// 报表项目、期间、币别、金额单位、项目数据类型各列，以及公共条件
        /// </summary>
        public void AddItemData(QueryItemDataBaseParams queryParams, IEnumerable<long> itemDataTypeIds, string itemId, string dataTypeId,
            string amount, string cycle, string year, string period, string currency, string unit)
        {
            // Placeholders 0 to 4 take the caller's expressions for item, data type, cycle,
            // currency and unit; the item join is inner, so data rows without an item record drop
            // out, while the left joins only leave names null.
            Join(string.Format(@"INNER JOIN T_BD_RPTITEM EM ON EM.FITEMID={0}
                LEFT JOIN T_BD_RPTITEM_L EML ON EML.FITEMID=EM.FITEMID AND EML.FLOCALEID=@FLOCALEID
                LEFT JOIN T_BD_RPTITEMDATATYPE DT ON DT.FDATATYPEID={1}
                LEFT JOIN T_BD_RPTITEMDATATYPE_L DTL ON DTL.FDATATYPEID={1} AND DTL.FLOCALEID=@FLOCALEID
                LEFT JOIN T_BD_RPTCYCLE_L CCL ON CCL.FCYCLEID={2} AND CCL.FLOCALEID=@FLOCALEID
                LEFT JOIN T_BD_CURRENCY CY ON CY.FCURRENCYID={3}
                LEFT JOIN T_BD_CURRENCY_L CYL ON CYL.FCURRENCYID={3} AND CYL.FLOCALEID=@FLOCALEID
                LEFT JOIN T_BD_AMOUNTUNIT_L UL ON UL.FID={4} AND UL.FLOCALEID=@FLOCALEID", itemId, dataTypeId, cycle, currency, unit));
            AddColumn("FRptItemNumber", "NVARCHAR(255)", "EM.FNUMBER");
            AddColumn("FRptItemName", "NVARCHAR(255)", "EML.FITEMNAME");
            AddColumn("FItemFormulaType", "INT", "EM.FITEMFORMULATYPE");
            AddColumn("FRptCycle", "NVARCHAR(255)", "CCL.FNAME");
            AddColumn("FYear", "INT", year);
            AddColumn("FPeriod", "INT", period);
            AddColumn("FCyCode", "NVARCHAR(255)", "CY.FNUMBER");
            AddColumn("FCyName", "NVARCHAR(255)", "CYL.FNAME");
            AddColumn("FMoneyAmountDigits", "INT", "CY.FAMOUNTDIGITS");
            AddColumn("FDataAmountDigits", "INT", "DT.FDIGITS");
            AddColumn("FCurrUnit", "NVARCHAR(255)", "UL.FNAME");
            AddColumn("FItemDataTypeName", "NVARCHAR(255)", "DTL.FNAME");
            // Each amount goes to exactly one of the two columns by its data type's nature: a
            // MONEY row sums into FMoneyAmount and a QUANTITY row into FDataAmount, and the CASE
            // yields NULL for the other column, which SUM ignores.
            AddColumn("FMoneyAmount", "DECIMAL(23,10)", "CASE WHEN DT.FDATATYPE=@FMONEY THEN " + amount + " END", true);
            AddColumn("FDataAmount", "DECIMAL(23,10)", "CASE WHEN DT.FDATATYPE=@FQUANTITY THEN " + amount + " END", true);
            _params.Add(new SqlParam("@FMONEY", KDDbType.Int32, (int)ItemDataType.MONEY));
            _params.Add(new SqlParam("@FQUANTITY", KDDbType.Int32, (int)ItemDataType.QUANTITY));

            // Compares year and period as a pair: with start year 5 period 11 and end year 6
            // period 2, year 6 period 1 passes both bounds while year 5 period 10 fails the start
            // bound.
            Where(string.Format("({0}>@FSTARTYEAR OR ({0}=@FSTARTYEAR AND {1}>=@FSTARTPERIOD))", year, period), "@FSTARTYEAR", KDDbType.Int32, queryParams.StartYear);
            Where(string.Format("({0}<@FENDYEAR OR ({0}=@FENDYEAR AND {1}<=@FENDPERIOD))", year, period), "@FENDYEAR", KDDbType.Int32, queryParams.EndYear);
            // These two parameters are added separately because each Where call binds only one
            // parameter.
            _params.Add(new SqlParam("@FSTARTPERIOD", KDDbType.Int32, queryParams.StartPeriod));
            _params.Add(new SqlParam("@FENDPERIOD", KDDbType.Int32, queryParams.EndPeriod));
            // A zero id leaves that filter off.
            if (queryParams.CycleId != 0)
            {
                Where(cycle + "=@FCYCLEID", "@FCYCLEID", KDDbType.Int32, queryParams.CycleId);
            }
            if (queryParams.CurrencyId != 0)
            {
                Where(currency + "=@FCURRENCYID", "@FCURRENCYID", KDDbType.Int64, queryParams.CurrencyId);
            }
            if (queryParams.CurrUnitId != 0)
            {
                Where(unit + "=@FCURRUNITID", "@FCURRUNITID", KDDbType.Int64, queryParams.CurrUnitId);
            }
            if (!string.IsNullOrWhiteSpace(queryParams.StartRptItemNumber))
            {
                // Item numbers compare as strings, so the range follows the database's string
                // ordering, not numeric value.
                Where("EM.FNUMBER>=@FSTARTNUMBER", "@FSTARTNUMBER", KDDbType.String, queryParams.StartRptItemNumber);
            }
            if (!string.IsNullOrWhiteSpace(queryParams.EndRptItemNumber))
            {
                Where("EM.FNUMBER<=@FENDNUMBER", "@FENDNUMBER", KDDbType.String, queryParams.EndRptItemNumber);
            }
            // Zero ids are removed first, so a list holding only zeros, as when a single unset
            // type id is passed, adds no type filter.
            List<long> dataTypeIds = itemDataTypeIds.Where(id => id != 0).ToList();
            if (dataTypeIds.Count > 0)
            {
                WhereIn(dataTypeId, "@FDATATYPEID", dataTypeIds);
            }
        }

        /// <summary>
        /// 罗列的维度：每个维度的成员编码、名称两列，成员须落在该维度的某个编码范围内
        /// </summary>
        public void AddDimensions(QueryDItemDataBaseParams queryParams, string dimensionTable, string entryId)
        {
            int i = 0;
            // Ordered by RptDimensionIndex, so the dimension columns appear in the order the
            // dimensions first appear in the filter grid.
            foreach (DItemFlexInfo flexInfo in queryParams.DItemFlexInfoList.Values.OrderBy(item => item.RptDimensionIndex))
            {
                string alias = "D" + (++i);
                // The join is inner, so an entry lacking a row for any listed dimension is
                // excluded; the aliases D1, D2 and so on keep each dimension's join and parameters
                // distinct.
                Join(string.Format("INNER JOIN {0} {1} ON {1}.FENTRYID={2} AND {1}.FDIMENSIONID=@{1}", dimensionTable, alias, entryId));
                _params.Add(new SqlParam("@" + alias, KDDbType.Int64, flexInfo.RptDimensionId));
                // Column names use the dimension id, so id 1001 gives F1001Number and F1001Name;
                // these are plain columns, so amounts are split per member.
                AddColumn(string.Format("F{0}Number", flexInfo.RptDimensionId), "NVARCHAR(255)", alias + ".FNUMBER");
                AddColumn(string.Format("F{0}Name", flexInfo.RptDimensionId), "NVARCHAR(255)", alias + ".FNAME");
                List<string> ranges = new List<string>();
                foreach (ItemFlexRange range in flexInfo.ItemFlexRangeList)
                {
                    // For example, the second range of D1 uses @D1R1F and @D1R1T, and a range with
                    // both ends empty reduces to (1=1) and admits every member.
                    string paramName = "@" + alias + "R" + ranges.Count;
                    List<string> bounds = new List<string> { "1=1" };
                    if (!string.IsNullOrEmpty(range.FlexItemNumberFrom))
                    {
                        bounds.Add(alias + ".FNUMBER>=" + paramName + "F");
                        _params.Add(new SqlParam(paramName + "F", KDDbType.String, range.FlexItemNumberFrom));
                    }
                    if (!string.IsNullOrEmpty(range.FlexItemNumberTo))
                    {
                        bounds.Add(alias + ".FNUMBER<=" + paramName + "T");
                        _params.Add(new SqlParam(paramName + "T", KDDbType.String, range.FlexItemNumberTo));
                    }
                    ranges.Add("(" + string.Join(" AND ", bounds) + ")");
                }
                // Ranges of one dimension are ORed, so a member passes if it falls in any of them;
                // different dimensions are ANDed through separate Where calls.
                Where("(" + string.Join(" OR ", ranges) + ")");
            }
        }

        /// <summary>
        /// 建中间表 tableName 并写入查询结果；dropFirst 时先删除同名表
        /// </summary>
        public void Run(Context ctx, string tableName, bool dropFirst = false)
        {
            // Without dropFirst, an existing table of the same name makes CREATE TABLE fail.
            if (dropFirst)
            {
                CommonFunction.DeleteTempTable(ctx, tableName);
            }
            DBUtils.Execute(ctx, "CREATE TABLE " + tableName + " (" + string.Join(",", _columns) + ")");
            // The definitions, insert names and selects are each joined in list order, which keeps
            // them lined up column by column.
            DBUtils.Execute(ctx, "INSERT INTO " + tableName + " (" + string.Join(",", _fields) + ") SELECT " + string.Join(",", _selects)
                + " FROM " + _from + _where + " GROUP BY " + string.Join(",", _groupBy), _params.ToArray());
        }
    }
}
