// Stand-in for the host platform: the report plug-in base class and what it exchanges with the report host.
using System.Collections.Generic;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.Report.PivotReport;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Contracts.Report
{
    /// <summary>The host creates a report by class name, sets Context, then calls these in its order.</summary>
    public class SysReportBaseService
    {
        public Context Context { get; set; }

        public ReportProperty ReportProperty { get; } = new ReportProperty();

        /// <summary>Select-list expression numbering rows as FIDENTITYID in the order given at {0}.</summary>
        public string KSQL_SEQ { get; set; } = " ROW_NUMBER() OVER (ORDER BY {0}) AS FIDENTITYID ";

        /// <summary>Set by a pivot report: its row, column and data fields.</summary>
        public PivotReportSettingInfo SettingInfo { get; set; }

        public virtual void Initialize()
        {
        }

        public virtual ReportTitles GetReportTitles(IRptParams filter)
        {
            return new ReportTitles();
        }

        public virtual ReportHeader GetReportHeaders(IRptParams filter)
        {
            return new ReportHeader();
        }

        public virtual List<SummaryField> GetSummaryColumnInfo(IRptParams filter)
        {
            return new List<SummaryField>();
        }

        public virtual void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
        }
    }
}

namespace Kingdee.BOS.Core.CommonFilter
{
    public class FilterParameter
    {
        public DynamicObject CustomFilter { get; set; }

        public string FilterString { get; set; }

        public string SortString { get; set; }
    }
}

namespace Kingdee.BOS.Core.Enums
{
    public static class BOSEnums
    {
        public enum Enu_SummaryType
        {
            SUM
        }
    }

    public enum SqlStorageType
    {
        SqlMoney,
        SqlDecimal
    }
}

namespace Kingdee.BOS.Core.List
{
    /// <summary>A column of the grid; a parent column groups its children under one caption.</summary>
    public class ListHeader
    {
        public string FieldName { get; set; }

        public LocaleValue Caption { get; set; }

        public int ColIndex { get; set; }

        public List<ListHeader> ChildHeaders { get; } = new List<ListHeader>();

        public ListHeader AddChild()
        {
            ListHeader child = new ListHeader();
            ChildHeaders.Add(child);
            return child;
        }

        public ListHeader AddChild(string fieldName, LocaleValue caption)
        {
            ListHeader child = AddChild();
            child.FieldName = fieldName;
            child.Caption = caption;
            return child;
        }

        public ListHeader AddChild(string fieldName, LocaleValue caption, SqlStorageType storageType, bool visible)
        {
            return AddChild(fieldName, caption);
        }
    }
}

namespace Kingdee.BOS.Core.Report
{
    /// <summary>What the host hands a report: the user's filter and the open parameters.</summary>
    public interface IRptParams
    {
        FilterParameter FilterParameter { get; }

        Dictionary<string, object> CustomParams { get; }
    }

    public class ReportHeader : ListHeader
    {
    }

    public class ReportTitles : Dictionary<string, string>
    {
        public void AddTitle(string key, string value)
        {
            this[key] = value;
        }
    }

    public class SummaryField
    {
        public SummaryField(string fieldName, BOSEnums.Enu_SummaryType summaryType)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; }
    }

    /// <summary>The field ByDecimalControlFieldName is shown with the decimal places its row holds in DecimalControlFieldName.</summary>
    public class DecimalControlField
    {
        public string ByDecimalControlFieldName { get; set; }

        public string DecimalControlFieldName { get; set; }
    }

    public enum ReportType
    {
        REPORT_NORMAL
    }

    public class ReportProperty
    {
        public ReportType ReportType { get; set; }

        public bool IsUIDesignerColumns { get; set; }

        public bool IsGroupSummary { get; set; }

        public List<DecimalControlField> DecimalControlFieldList { get; set; } = new List<DecimalControlField>();

        public LocaleValue ReportName { get; set; }
    }
}
