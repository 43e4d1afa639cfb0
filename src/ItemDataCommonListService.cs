/*
 * Report service for item data. Initialize sets the report type, grouping summary and the
 * decimal-control pairs. GetReportHeaders resets the column counter and lays out columns in a
 * fixed order, with subclass hooks inserted before the item columns. BuilderReportSqlAndTempTable
 * takes ReportManageInfo from the open parameters and, when it is present, forwards each period.
 * It then fills a temp table and copies it into the report table through virtual hooks that are
 * empty here, and finally deletes the temp table. The header shape also depends on
 * ReportManageInfo and on the item data type chosen in the custom filter.
 */
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.DataEntity;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using IxbeNo.FIN.App.Core;
using IxbeNo.FIN.CR.App.Core;
using IxbeNo.FIN.CR.App.Core.QueryItemData;
using IxbeNo.FIN.CR.Common.BusinessEntity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;


namespace IxbeNo.FIN.CR.App.Report
{
    /// <summary>
    /// 项目数据公共查询-》服务插件
    /// </summary>
    [Description("项目数据公共查询-服务插件")]
    public class ItemDataCommonListService : SysReportBaseService
    {
        #region 成员变量
        /// <summary>
        /// Running column index shared with subclasses. Each added header takes the current value
        /// and then increments it.
        /// </summary>
        protected int _currentColIndex = 0;
        /// <summary>
        /// When non-null, this triggers period forwarding and leaves the cycle, year and period
        /// columns out of the header.
        /// </summary>
        private ReportManageInfo _reportInfo;
        #endregion
        #region 属性
        protected int LocaleId
        {
            // The current user's locale LCID, used for every header caption.
            get { return base.Context.UserLocale.LCID; }
        }

        protected ReportManageInfo ReportManageInfo
        {
            get { return _reportInfo; }
            set { _reportInfo = value; }
        }
        #endregion
        #region 重载父类函数
        public override void Initialize()
        {
            OnInitialize();
            SetDecimalControl();
        }

        public override ReportTitles GetReportTitles(IRptParams filter)
        {
            return base.GetReportTitles(filter);
        }

        public override ReportHeader GetReportHeaders(IRptParams filter)
        {
            ReportHeader reportHeader = new ReportHeader();
            // Reset so that each header build numbers its columns from 0 instead of continuing
            // from an earlier build on the same instance.
            _currentColIndex = 0;
            SetMainShowTitle(filter, reportHeader);
            return reportHeader;
        }

        public override List<SummaryField> GetSummaryColumnInfo(IRptParams filter)
        {
            // The filter is not used; the same two SUM fields are always returned.
            return SetSummaryFieldInfo(filter);
        }

        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            // ReportManageInfo is only replaced when the key is present. Otherwise any value left
            // from an earlier call on this instance stays.
            Dictionary<string, object> sourceParameters = filter.CustomParams["OpenParameter"] as Dictionary<string, object>;
            if (sourceParameters.ContainsKey("ReportManageInfo"))
            {
                _reportInfo = sourceParameters["ReportManageInfo"] as ReportManageInfo;
            }
            // When the name is blank, neither forwarding nor the fill and copy run, but the delete
            // call below is still made.
            String strItemDataTempTable = CommonFunction.GetTempTableName(this.Context);
            if (!String.IsNullOrWhiteSpace(strItemDataTempTable))
            {
                //按报表周期逐期结转
                if (_reportInfo != null)
                {
                    RptItemForwardService forwardService = new RptItemForwardService();
                    // Forwarding runs before the temp table is filled, so the data read afterwards
                    // covers the forwarded periods for this scope, cycle, year and period.
                    forwardService.ForwardEachPeriod(this.Context, _reportInfo.ScopeTypeID, _reportInfo.ScopeID, _reportInfo.ReportCycle,
                        _reportInfo.CurrentYear, _reportInfo.CurrentPeriod, false);
                }
                // The fill must come before the copy, because InsertToBosTable reads from the same
                // temp table.
                GetItemDataTempTable(filter, strItemDataTempTable);
                InsertToBosTable(this.Context, filter, tableName, strItemDataTempTable);
            }
            CommonFunction.DeleteTempTable(this.Context, strItemDataTempTable);
        }
        #endregion

        #region 通用处理
        /// <summary>
        /// 特殊属性设置：报表类型、是否由界面设计列、是否按分组显示统计行
        /// </summary>
        public void OnInitialize()
        {
            this.ReportProperty.ReportType = ReportType.REPORT_NORMAL;
            this.ReportProperty.IsUIDesignerColumns = false;
            this.ReportProperty.IsGroupSummary = true;
        }

        /// <summary>
        /// 金额、数量字段的小数位数控制
        /// </summary>
        public void SetDecimalControl()
        {
            List<DecimalControlField> listControlField = new List<DecimalControlField>();
            // Pairs the amount column FMoneyAmount with the FMONEYAMOUNTDIGITS field for
            // decimal-place control.
            DecimalControlField fieldDecimalControl = new DecimalControlField()
            {
                ByDecimalControlFieldName = "FMoneyAmount",
                DecimalControlFieldName = "FMONEYAMOUNTDIGITS"
            };
            listControlField.Add(fieldDecimalControl);

            // Same pairing for the quantity column FDataAmount and FDATAAMOUNTDIGITS.
            fieldDecimalControl = new DecimalControlField()
            {
                ByDecimalControlFieldName = "FDataAmount",
                DecimalControlFieldName = "FDATAAMOUNTDIGITS"
            };
            listControlField.Add(fieldDecimalControl);
            // Replaces the property's list with these two pairs.
            this.ReportProperty.DecimalControlFieldList = listControlField;
        }
        /// <summary>
        /// 功能描述：获取过滤语句
        /// </summary>
        public string GetFilterSql(IRptParams filter)
        {
            StringBuilder sbWhere = new StringBuilder();
            string filterString = filter.FilterParameter.FilterString;
            if (!String.IsNullOrWhiteSpace(filterString))
            {
                // The leading " And " lets the result be appended after an existing WHERE
                // condition; an empty filter gives an empty string.
                sbWhere.AppendFormat(" And {0}", filterString);
            }

            return sbWhere.ToString();
        }
        /// <summary>
        /// 功能描述：获取排序语句
        /// </summary>
        public string OrderByFilter(IRptParams filter)
        {
            StringBuilder sbOrderBy = new StringBuilder();
            string sort = filter.FilterParameter.SortString;
            // Falls back to ascending item number when no sort is given.
            if (string.IsNullOrWhiteSpace(sort))
            {
                sort = " FRptItemNumber  ASC ";//项目编码从小到大排序
            }
            // AppendLine adds a line break after the sort text.
            sbOrderBy.AppendLine(sort);
            return sbOrderBy.ToString();
        }
        /// <summary>
        /// 统计列设置
        /// </summary>
        public List<SummaryField> SetSummaryFieldInfo(IRptParams filter)
        {
            // Both fields are summed; they match the amount columns that the header marks as
            // summable.
            return new List<SummaryField>
            {
                new SummaryField("FMoneyAmount",BOSEnums.Enu_SummaryType.SUM),
                new SummaryField("FDataAmount",BOSEnums.Enu_SummaryType.SUM)
            };
        }
        /// <summary>
        /// ListHeader(列表表头)
        /// </summary>
        /// <param name="reportHeader"></param>
        protected virtual void AppendReportHeader(ReportHeader reportHeader)
        {

        }

        /// <summary>
        /// 设置合计列标题
        /// </summary>
        /// <param name="header"></param>
        /// <param name="idPrefix"></param>
        /// <param name="combineTitle"></param>
        protected virtual void CombineDimensionColTitle(ReportHeader header, String idPrefix, String combineTitle)
        {

        }
        /// <summary>
        /// 设置主体列标题
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="reportHeader"></param>
        private void SetMainShowTitle(IRptParams filter, ReportHeader reportHeader)
        {
            //获取自定义的过滤条件
            DynamicObject customFilter = filter.FilterParameter.CustomFilter;
            // The subclass hook runs first, so its columns come before the dimension group and the
            // item columns.
            AppendReportHeader(reportHeader);
            // The base CombineDimensionColTitle is empty; only a subclass adds the FRptDimension
            // group here.
            CombineDimensionColTitle(reportHeader, "FRptDimension", ResManager.LoadKDString("项目维度", "003285000011719",
                SubSystemType.REPORT));
            ListHeader header = reportHeader.AddChild("FRptItemNumber", new LocaleValue(ResManager.LoadKDString("报表项目编码", "003285000011720",
                SubSystemType.REPORT), LocaleId));
            // After the hooks, item number and item name take the next two indexes.
            header.ColIndex = _currentColIndex++;
            header = reportHeader.AddChild("FRptItemName", new LocaleValue(ResManager.LoadKDString("报表项目名称", "003285000011721",
                SubSystemType.REPORT), LocaleId));
            header.ColIndex = _currentColIndex++;
            // Cycle, year and period columns appear only when no ReportManageInfo has been set.
            if (ReportManageInfo == null)
            {
                header = reportHeader.AddChild("FRptCycle", new LocaleValue(ResManager.LoadKDString("报表周期", "003285000011722",
                SubSystemType.REPORT), LocaleId));
                header.ColIndex = _currentColIndex++;
                header = reportHeader.AddChild("FYear", new LocaleValue(ResManager.LoadKDString("年度", "003285000011723",
                SubSystemType.REPORT), LocaleId));
                header.ColIndex = _currentColIndex++;
                header = reportHeader.AddChild("FPeriod", new LocaleValue(ResManager.LoadKDString("期间", "003285000011724",
                    SubSystemType.REPORT), LocaleId));
                header.ColIndex = _currentColIndex++;
            }
            // Currency code, currency name, amount unit and data type name always follow, in this
            // order.
            header = reportHeader.AddChild("FCyCode", new LocaleValue(ResManager.LoadKDString("币别代码", "003285000011725",
                SubSystemType.REPORT), LocaleId));
            header.ColIndex = _currentColIndex++;
            header = reportHeader.AddChild("FCyName", new LocaleValue(ResManager.LoadKDString("币别名称", "003285000011726",
                SubSystemType.REPORT), LocaleId));
            header.ColIndex = _currentColIndex++;
            header = reportHeader.AddChild("FCurrUnit", new LocaleValue(ResManager.LoadKDString("金额单位", "003285000011727",
                SubSystemType.REPORT), LocaleId));
            header.ColIndex = _currentColIndex++;
            header = reportHeader.AddChild("FItemDataTypeName", new LocaleValue(ResManager.LoadKDString("项目数据类型", "003285000011728",
                SubSystemType.REPORT), LocaleId));
            header.ColIndex = _currentColIndex++;

            // The chosen data type decides the amount columns. MONEY adds only FMoneyAmount,
            // QUANTITY adds only FDataAmount, any other type adds neither, and no selection adds
            // both.
            DynamicObject itemDataType = customFilter["ItemDataTypeId"] as DynamicObject;
            if (itemDataType != null)
            {
                if (Convert.ToInt32(itemDataType["DataType"]) == (int)ItemDataType.MONEY)
                {
                    header = reportHeader.AddChild("FMoneyAmount", new LocaleValue(ResManager.LoadKDString("金额", "003285000011729",
                        SubSystemType.REPORT), LocaleId), SqlStorageType.SqlMoney, true);
                    header.ColIndex = _currentColIndex++;
                }
                else if (Convert.ToInt32(itemDataType["DataType"]) == (int)ItemDataType.QUANTITY)
                {
                    header = reportHeader.AddChild("FDataAmount", new LocaleValue(ResManager.LoadKDString("数量", "003285000011730",
                        SubSystemType.REPORT), LocaleId), SqlStorageType.SqlDecimal, true);
                    header.ColIndex = _currentColIndex++;
                }
            }
            else
            {
                // With no data type selected, both amount columns are shown, money first.
                header = reportHeader.AddChild("FMoneyAmount", new LocaleValue(ResManager.LoadKDString("金额", "003285000011729",
                    SubSystemType.REPORT), LocaleId), SqlStorageType.SqlMoney, true);
                header.ColIndex = _currentColIndex++;
                header = reportHeader.AddChild("FDataAmount", new LocaleValue(ResManager.LoadKDString("数量", "003285000011730",
                   SubSystemType.REPORT), LocaleId), SqlStorageType.SqlDecimal, true);
                header.ColIndex = _currentColIndex++;
            }

        }

        /// <summary>
        /// Hook for subclasses to fill the named temp table, before InsertToBosTable reads it.
        /// </summary>
        protected virtual void GetItemDataTempTable(IRptParams filter, string strFromTempTable)
        {
        }

        /// <summary>
        /// Hook for subclasses to copy rows from the item-data temp table into the report table
        /// tableName.
        /// </summary>
        protected virtual void InsertToBosTable(Context ctx, IRptParams filter, string tableName, string strItemDataTempTable)
        {
        }
        #endregion


    }
}
