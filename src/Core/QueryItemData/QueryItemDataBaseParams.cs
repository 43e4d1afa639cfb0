/*
 * Shared filter settings for all item data queries, plus, for the dimension-based queries, the
 * dimension list with member number ranges.
 */
using System.Collections.Generic;

namespace IxbeNo.FIN.CR.App.Core.QueryItemData
{
    /// <summary>
    /// 项目数据查询的公共条件；id 为 0 时不限
    /// </summary>
    public class QueryItemDataBaseParams
    {
        public int CycleId { get; set; }

        /// <summary>
        /// Also selects which yearly item data table the management queries read.
        /// </summary>
        public int StartYear { get; set; }

        public int EndYear { get; set; }

        /// <summary>
        /// Compared together with the year, never on its own.
        /// </summary>
        public int StartPeriod { get; set; }

        public int EndPeriod { get; set; }

        public long CurrencyId { get; set; }

        public long CurrUnitId { get; set; }

        /// <summary>
        /// 报表项目编码范围，未设置的一端不限
        /// </summary>
        public string StartRptItemNumber { get; set; }

        public string EndRptItemNumber { get; set; }

        /// <summary>
        /// The dimension queries use this as their single data type, and 0 means any type.
        /// </summary>
        public long ItemDataTypeId { get; set; }

        /// <summary>
        /// 报表类型（管理报表）或数据种类（合并报表）
        /// </summary>
        public List<int> RptTypeList { get; set; }
    }

    /// <summary>
    /// 动态项目数据查询条件的基类：按维度罗列
    /// </summary>
    public class QueryDItemDataBaseParams : QueryItemDataBaseParams
    {
        /// <summary>
        /// 罗列的维度，键为报表维度 Id
        /// </summary>
        public Dictionary<long, DItemFlexInfo> DItemFlexInfoList { get; } = new Dictionary<long, DItemFlexInfo>();
    }

    /// <summary>
    /// 罗列的维度及其成员编码范围
    /// </summary>
    public class DItemFlexInfo
    {
        public long RptDimensionId { get; set; }

        /// <summary>
        /// 维度在过滤表格中首次出现的行号，决定列的顺序
        /// </summary>
        public int RptDimensionIndex { get; set; }

        public string RptDimensionNumber { get; set; }

        public string RptDimensionName { get; set; }

        public string FlexTypeNumber { get; set; }

        public string FlexTypeName { get; set; }

        /// <summary>
        /// A dimension's ranges are ORed in the query.
        /// </summary>
        public List<ItemFlexRange> ItemFlexRangeList { get; } = new List<ItemFlexRange>();
    }

    /// <summary>
    /// 维度成员编码范围，空的一端不限
    /// </summary>
    public class ItemFlexRange
    {
        public string FlexItemNumberFrom { get; set; }

        public string FlexItemNumberTo { get; set; }
    }
}
