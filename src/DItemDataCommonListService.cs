/*
 * Builds the combined dimension column group for the dynamic variant of the item-data report.
 * Under one parent header it adds a name column and a number column for each entry of
 * DItemFlexInfoList, sorted by RptDimensionIndex. Column indexes come from the shared
 * _currentColIndex counter, which the base GetReportHeaders resets, so the parent and each child
 * each take one index.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Resource;
using IxbeNo.FIN.CR.App.Core.QueryItemData;
using System;
using System.ComponentModel;
using System.Linq;

namespace IxbeNo.FIN.CR.App.Report
{
    /// <summary>
    /// 动态项目数据公共查询-》服务插件
    /// </summary>
    [Description("动态项目数据公共查询-服务插件")]
    public class DItemDataCommonListService : ItemDataCommonListService
    {
        #region 参数定义
        /// <summary>
        /// Must be set before headers are built, because CombineDimensionColTitle reads its
        /// DItemFlexInfoList without a null check.
        /// </summary>
        protected QueryDItemDataBaseParams _queryDItemDataBaseParams;
        #endregion

        #region 重载父类函数

        /// <summary>
        /// 设置合计列标题
        /// </summary>
        /// <param name="header"></param>
        /// <param name="idPrefix"></param>
        /// <param name="combineTitle"></param>
        protected override void CombineDimensionColTitle(ReportHeader header,String idPrefix, String combineTitle)
        {
            ListHeader colHeaders = header.AddChild();
            // The parent takes its index before its children. For example, with the counter at 0
            // and two dimensions, the parent gets 0, then name 1, number 2, name 3, number 4,
            // leaving 5 for the base class's item number column.
            colHeaders.ColIndex = _currentColIndex++;//列索引
            colHeaders.FieldName = idPrefix;
            colHeaders.Caption = new LocaleValue(combineTitle, LocaleId);
            // Sorting by RptDimensionIndex fixes the column order whatever order the entries are
            // stored in. Each entry's Key names its child fields, so key X yields FXName and
            // FXNumber.
            var sortList = _queryDItemDataBaseParams.DItemFlexInfoList.OrderBy(item => item.Value.RptDimensionIndex);
            foreach (var item in sortList)
            {
                //BOS分析维度无法写入报表项目名称及编码，故需在报表增加非基础资料字段进行赋值
                ListHeader dimensionNameHeader = colHeaders.AddChild(string.Format("F{0}Name", item.Key), new LocaleValue(string.Format(ResManager.LoadKDString("{0}名称", "003285000011717",
               SubSystemType.REPORT), item.Value.RptDimensionName), LocaleId));
                // Name and number columns alternate per dimension, with the name column always
                // first.
                dimensionNameHeader.ColIndex = _currentColIndex++;
                ListHeader dimensionNumberHeader = colHeaders.AddChild(string.Format("F{0}Number", item.Key), new LocaleValue(string.Format(ResManager.LoadKDString("{0}编码", "003285000011718",
               SubSystemType.REPORT), item.Value.RptDimensionName), LocaleId));
                dimensionNumberHeader.ColIndex = _currentColIndex++;
            }
        }
        #endregion


    }
}
