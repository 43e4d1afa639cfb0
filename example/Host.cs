/*
 * Runs one report class the way a host would and renders its result as tab-separated text. Run
 * finds the class by name, parses the filter file through RptParams, and then asks the report for,
 * in order, its initialization, titles, the temp-table build, headers and summary columns. It then
 * reads the filled table and formats each row. The columns come from the pivot setting when the
 * report has one, and from the header tree otherwise. Cell turns each value into text using either
 * the pivot format or a per-row digit count. The temp table is dropped in finally, whether or not
 * building or reading it throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.Report.PivotReport;
using IxbeNo.FIN.CR.App.Report;

namespace ReportExample
{
    /// <summary>
    /// The report host's part: creates a report by class name, calls it in the host's order and prints its grid.
    /// </summary>
    public static class Host
    {
        public static string Run(string className, string filterJson)
        {
            // Single throws unless exactly one type in the assembly has that simple name, so a
            // misspelt or ambiguous class name stops the run here.
            Type type = typeof(ItemDataCommonListService).Assembly.GetTypes().Single(t => t.Name == className);
            SysReportBaseService report = (SysReportBaseService)Activator.CreateInstance(type);
            Context ctx = new Context();
            report.Context = ctx;
            IRptParams filter = RptParams.Parse(filterJson);
            report.Initialize();
            ReportTitles titles = report.GetReportTitles(filter);
            // Format "N" gives 32 hex digits without hyphens, so each run gets a fresh upper-case
            // name of TMP followed by 32 characters.
            string tableName = "TMP" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            try
            {
                // The report creates and fills the table itself here, and the headers and summary
                // columns are requested only after it exists.
                report.BuilderReportSqlAndTempTable(filter, tableName);
                ReportHeader header = report.GetReportHeaders(filter);
                List<SummaryField> summaryFields = report.GetSummaryColumnInfo(filter);
                // Rows are read in FIDENTITYID order, so the report's temp table must have that
                // column or the SELECT fails.
                DataTable data = DBUtils.ExecuteDataSet(ctx, "SELECT * FROM " + tableName + " ORDER BY FIDENTITYID", new List<SqlParam>()).Tables[0];

                StringBuilder grid = new StringBuilder();
                // When ReportName is null, the class name becomes the grid's first line.
                grid.AppendLine(report.ReportProperty.ReportName?.ToString() ?? type.Name);
                foreach (KeyValuePair<string, string> title in titles)
                {
                    grid.AppendLine(title.Key + ": " + title.Value);
                }
                // With a pivot setting, PivotColumns also writes the rows, columns and data field
                // lists above the caption line; otherwise the header tree decides the columns.
                List<Column> columns = report.SettingInfo != null ? PivotColumns(report.SettingInfo, grid) : HeaderColumns(header, data);
                grid.AppendLine(string.Join("\t", columns.Select(c => c.Caption)));
                // Maps a field to the field whose per-row value gives its decimal places; keys
                // compare case-insensitively, and two entries for the same field make ToDictionary
                // throw.
                Dictionary<string, string> digitFields = report.ReportProperty.DecimalControlFieldList
                    .ToDictionary(f => f.ByDecimalControlFieldName, f => f.DecimalControlFieldName, StringComparer.OrdinalIgnoreCase);
                foreach (DataRow row in data.Rows)
                {
                    grid.AppendLine(string.Join("\t", columns.Select(c => Cell(row, c, digitFields))));
                }
                if (summaryFields.Count > 0)
                {
                    HashSet<string> summed = new HashSet<string>(summaryFields.Select(f => f.FieldName), StringComparer.OrdinalIgnoreCase);
                    // Each summed column that exists in the table totals its non-null values, so
                    // 1.25, null and 2 give 3.25; other columns stay empty, and the first column
                    // reads Total unless it is itself summed.
                    grid.AppendLine(string.Join("\t", columns.Select((c, i) => summed.Contains(c.FieldName ?? "") && data.Columns.Contains(c.FieldName)
                        ? Format(data.Rows.Cast<DataRow>().Where(r => r[c.FieldName] != DBNull.Value).Sum(r => Convert.ToDecimal(r[c.FieldName])))
                        : i == 0 ? "Total" : "")));
                }
                return grid.ToString();
            }
            finally
            {
                // Runs on both success and failure; IF EXISTS keeps the drop from failing when the
                // build threw before the table was created.
                DBUtils.Execute(ctx, "DROP TABLE IF EXISTS " + tableName);
            }
        }

        /// <summary>
        /// One grid column: the table field it reads, its caption, and an optional .NET number
        /// format that takes precedence over digit control.
        /// </summary>
        private class Column
        {
            public string FieldName;
            public string Caption;
            public string Format;
        }

        /// <summary>The header's columns in ColIndex order, a parent before its children; with no header, the table's columns.</summary>
        private static List<Column> HeaderColumns(ListHeader header, DataTable data)
        {
            List<Column> columns = new List<Column>();
            foreach (ListHeader child in header.ChildHeaders.OrderBy(h => h.ColIndex))
            {
                columns.Add(new Column { FieldName = child.FieldName, Caption = child.Caption?.ToString() });
                // Passing null data means only the top level can fall back to the table's columns;
                // a parent whose field is null or absent from the table still gets a column, which
                // Cell leaves blank.
                columns.AddRange(HeaderColumns(child, null));
            }
            if (data != null && columns.Count == 0)
            {
                columns.AddRange(data.Columns.Cast<DataColumn>().Select(c => new Column { FieldName = c.ColumnName, Caption = c.ColumnName }));
            }
            return columns;
        }

        /// <summary>A pivot's row, column and data fields, listed, then used as the grid's columns.</summary>
        private static List<Column> PivotColumns(PivotReportSettingInfo setting, StringBuilder grid)
        {
            List<Column> columns = new List<Column>();
            // Order is rows, then columns, then data fields, and each group writes one "name:
            // field list" line before the captions.
            foreach (var (name, fields) in new[] { ("rows", setting.RowTitleFields), ("columns", setting.ColTitleFields), ("data", setting.AggregateFields) })
            {
                grid.AppendLine(name + ": " + string.Join(", ", fields.Select(f => f.Field.Name + " (" + f.Field.FieldName + ")")));
                columns.AddRange(fields.Select(f => new Column { FieldName = f.Field.FieldName, Caption = f.Field.Name.ToString(), Format = f.Format }));
            }
            return columns;
        }

        private static string Cell(DataRow row, Column column, Dictionary<string, string> digitFields)
        {
            // A missing field name, a field not in the table, or a DB null all give an empty cell
            // rather than an error.
            if (column.FieldName == null || !row.Table.Columns.Contains(column.FieldName) || row[column.FieldName] == DBNull.Value)
            {
                return "";
            }
            object value = row[column.FieldName];
            if (column.Format != null)
            {
                // A pivot format wins over digit control, and the value must convert to decimal.
                return Convert.ToDecimal(value).ToString(column.Format, CultureInfo.InvariantCulture);
            }
            // For example, a value of 12.3456 whose digits field holds 2 is formatted with F2 as
            // 12.35; a null digits value falls through to plain text.
            if (digitFields.TryGetValue(column.FieldName, out string digitsField) && row[digitsField] != DBNull.Value)
            {
                return Convert.ToDecimal(value).ToString("F" + Convert.ToInt32(row[digitsField]), CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string Format(decimal number)
        {
            // Up to ten decimals with trailing zeros dropped: 3.2500000000 prints as 3.25 and 4 as
            // 4.
            return number.ToString("0.##########", CultureInfo.InvariantCulture);
        }
    }
}
