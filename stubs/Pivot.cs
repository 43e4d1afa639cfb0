// Stand-in for the host platform: the pivot report settings and the field descriptions they are made of.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.GroupElement;

namespace Kingdee.BOS.Core.Metadata
{
    public class Field
    {
        public string Key { get; set; }

        public string FieldName { get; set; }

        public LocaleValue Name { get; set; }
    }
}

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class TextField : Field
    {
    }

    public class DecimalField : Field
    {
    }
}

namespace Kingdee.BOS.Core.Metadata.GroupElement
{
    public enum GroupSumType
    {
        SUM
    }
}

namespace Kingdee.BOS.Core.Report.PivotReport
{
    /// <summary>A field placed in the pivot; Format is the number format of a data field.</summary>
    public class SettingField
    {
        public Field Field { get; set; }

        public string Format { get; set; }

        public bool IsShowTotal { get; set; }

        public bool IsAllowDrag { get; set; }
    }

    public class PivotReportSettingInfo
    {
        public bool IsShowGrandTotal { get; set; }

        public bool AllowExpand { get; set; }

        public List<SettingField> RowTitleFields { get; } = new List<SettingField>();

        public List<SettingField> ColTitleFields { get; } = new List<SettingField>();

        public List<SettingField> AggregateFields { get; } = new List<SettingField>();

        public List<SettingField> SelectedFields { get; } = new List<SettingField>();

        public static SettingField CreateColumnSettingField(Field field, int sequence)
        {
            return new SettingField { Field = field };
        }

        /// <summary>
        /// sequence and sumType are ignored in this stub, so data fields carry no summary type or
        /// order, unlike the platform's factory, which records both.
        /// </summary>
        public static SettingField CreateDataSettingField(Field field, int sequence, GroupSumType sumType, string format)
        {
            return new SettingField { Field = field, Format = format };
        }
    }
}
