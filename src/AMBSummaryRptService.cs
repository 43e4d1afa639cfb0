/*
 * Builds a pivot report that sums report-item amounts per profit centre for one reporting period,
 * with optional comparison columns. BuilderReportSqlAndTempTable drives the work. GetCurReportData
 * queries the current period together with any previous-period and prior-year rows, derives share
 * and change percentages, and keeps only current-period rows. BuildProfitCenter then spreads each
 * centre's ancestors over generated level columns, can append total and subtotal rows, and numbers
 * the rows, after which the table is written to a temp table shaped by CreateDynamicTempTable and
 * the pivot layout is defined for the orientation chosen by the DIRECTION filter value. The option
 * flags, profitColumns and ShowDirect are instance fields that earlier steps write and later steps
 * read, so the steps must run in this order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.GroupElement;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.Report.PivotReport;
using Kingdee.BOS.KDSReportCommon;
using Kingdee.BOS.KDSReportCommon.Enums;
using Kingdee.BOS.KDSReportEntity.BusinessClass;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using IxbeNo.FIN.App.Core;

namespace IxbeNo.FIN.CR.App.Report
{
    /// <summary>
    /// 阿米巴汇总表
    /// </summary>
    [Description("阿米巴汇总表")]
    public class AMBSummaryRptService : SysReportBaseService
    {
        /// <summary>
        /// Filter key of the selected profit system object. BuilderReportSqlAndTempTable reads its
        /// Id from here, while GetCurReportData reads the flattened "PROFITSYSTEM_Id" entry
        /// instead.
        /// </summary>
        private const string PROFITSYSTEM = "PROFITSYSTEM";
        /// <summary>
        /// FRPTSAMPLE, FTTITLEDATE and FCURRENCYID are the keys of the three header titles filled
        /// in GetReportTitles. SAMPLERPT is the filter entry whose Name becomes the first of them.
        /// </summary>
        private const string KEY_FRPTSAMPLE = "FRPTSAMPLE";
        private const string SAMPLERPT = "SAMPLERPT";
        private const string KEY_FTTITLEDATE = "FTTITLEDATE";
        private const string KEY_FCURRENCYID = "FCURRENCYID";
        /// <summary>
        /// Name of the column that carries the profit centre name returned by the query. Because it
        /// starts with "p_p" it is caught wherever level columns are matched by that prefix, but
        /// GetProfitColumns leaves it out because it also starts with "p_pn".
        /// </summary>
        private const string p_pnn = "p_pnn";
        /// <summary>
        /// This name and the four below serve at once as DataTable column names, temp table column
        /// names, aliases in the subtotal SQL and pivot field keys, so each must stay identical in
        /// all of those places.
        /// </summary>
        private const string curPeriodRate = "CURPERIODRATE";
        private const string prePeriodData = "PREPERIODDATA";
        private const string prePeriodRate = "PREPERIODRATE";
        private const string yearData = "YEARDATA";
        private const string yearRate = "YEARRATE";

        /// <summary>
        /// The custom filter object. GetReportTitles and BuilderReportSqlAndTempTable assign it,
        /// and GetCurReportData takes it from the filter itself only when it is still null.
        /// </summary>
        private DynamicObject param;
        private Context ctx;
        /// <summary>
        /// These three option flags are read from the filter in GetCurReportData. They then decide
        /// which comparison columns exist in the DataTable, in both temp tables and in the pivot
        /// settings.
        /// </summary>
        private bool samePeriod;
        private bool previousPeriod;
        private bool previousPeriodYear;
        /// <summary>
        /// LEVELID from the filter. When it differs from the profit-system id, the query keeps only
        /// the centre with this id and its direct children.
        /// </summary>
        private long level;

        /// <summary>
        /// Caches the context, switches on group summary and sets the localized report name.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            this.ctx = this.Context;
            this.ReportProperty.IsGroupSummary = true;
            this.ReportProperty.ReportName = new LocaleValue(ResManager.LoadKDString("阿米巴汇总表", "003285000024257"/**阿米巴汇总表**/,SubSystemType.FIN), ctx.UserLocale.LCID);
        }

        /// <summary>
        /// Stores the filter in param and builds three header titles: the name of the chosen sample
        /// report, a period text and the currency name. The period text depends on CYCLEID. A daily
        /// cycle gives the year, the year word, then the month and day, each padded to two digits
        /// and followed by its unit word (month 3 becomes "03"). Monthly and quarterly cycles give
        /// year, year word, RPTPERIOD and the period word, and a yearly cycle gives the year and
        /// the year word. Any other cycle adds no period title. The year word is the localized
        /// field year.
        /// </summary>
        public override ReportTitles GetReportTitles(IRptParams filter)
        {
            ReportTitles titles = new ReportTitles();
            param = filter.FilterParameter.CustomFilter;
            var dySample = param[SAMPLERPT] as DynamicObject;
            //报表方案
            titles.AddTitle(KEY_FRPTSAMPLE, dySample["Name"].ToString());
            //填报版本
            int cycleId = Convert.ToInt32(param["CYCLEID"]);
            switch (cycleId)
            {
                case (int)KDSEnums.enuCycle.Day:
                    var dtDate = Convert.ToDateTime(param["RPTDATE"]);
                    titles.AddTitle(KEY_FTTITLEDATE, dtDate.Year.ToString() + year + dtDate.Month.ToString().PadLeft(2, '0') + ResManager.LoadKDString("月", "003285000024258"/**月**/,SubSystemType.FIN) + dtDate.Day.ToString().PadLeft(2, '0') + ResManager.LoadKDString("日", "003285000024260"/**日**/,SubSystemType.FIN));
                    break;
                case (int)KDSEnums.enuCycle.Month:
                case (int)KDSEnums.enuCycle.Quarter:
                    titles.AddTitle(KEY_FTTITLEDATE, param["RPTYEAR"].ToString() + year + param["RPTPERIOD"].ToString() + ResManager.LoadKDString("期", "003285000018214"/**期**/,SubSystemType.FIN));
                    break;
                case (int)KDSEnums.enuCycle.Year:
                    titles.AddTitle(KEY_FTTITLEDATE, param["RPTYEAR"].ToString() + year);
                    break;
            }
            //金额单位
            var dyCurrency = param["CURRENCYID"] as DynamicObject;
            titles.AddTitle(KEY_FCURRENCYID, dyCurrency["Name"].ToString());
            return titles;
        }

        /// <summary>
        /// Produces the report. It clears the cached profitColumns, reads the profit system and
        /// currency ids, fetches and reshapes the data, creates and fills the temp table named
        /// tableName, and then defines the pivot layout. With ShowDirect 1 the level columns and
        /// p_pnn become column title fields, and frow, item name and data type become row fields;
        /// otherwise the levels become row fields and item name and data type become column fields.
        /// famount and each enabled comparison column become SUM aggregate fields. The DataTable is
        /// cleared and disposed at the end.
        /// </summary>
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            //参数
            profitColumns = new List<string>();
            param = filter.FilterParameter.CustomFilter;
            // The profit system and the currency come from their reference objects here, while
            // GetCurReportData reads the same choices from the flattened "_Id" entries.
            DynamicObject dyProfit = param[PROFITSYSTEM] as DynamicObject;
            long profitSystemId = Convert.ToInt64(dyProfit["Id"]);
            DynamicObject dyCurr = param["CURRENCYID"] as DynamicObject;
            long currencyId = Convert.ToInt64(dyCurr["Id"]);

            //数据
            DataTable dTable = GetCurReportData(filter);

            // ShowDirect must be read before BuildProfitCenter and CreateDynamicTempTable. Both
            // check it: subtotal and total rows are built only when it is 0, and the frow column
            // is created only when it is 1.
            ShowDirect = Convert.ToInt32(param["DIRECTION"]);

            #region 处理利润中心
            // BuildProfitCenter changes dTable in place: it adds level columns, removes p_pn and,
            // depending on the options, adds rows. Its return value is that same table and is not
            // used here.
            BuildProfitCenter(dTable, profitSystemId);
            #endregion

            #region 动态建临时表
            // The flags samePeriod, previousPeriod and previousPeriodYear, and the subtotal and
            // total switches, are only set inside GetCurReportData. The temp table columns,
            // BuildProfitCenter and the pivot fields below all branch on them, so the data must be
            // fetched before any of these steps run.
            this.CreateDynamicTempTable(tableName, dTable);
            // BulkInserts receives only the DataTable, so its TableName is set first to the temp
            // table created just above.
            dTable.TableName = tableName;
            DBUtils.BulkInserts(ctx, dTable);
            #endregion

            // Format string derived from the currency's amount digits. It formats every aggregate
            // field, the percentage columns included.
            string digits = CommonFunction.GetAmountDigits(ctx, currencyId);
            // Grand totals and expanding are switched off, and every field below also has
            // IsShowTotal and IsAllowDrag set to false, so the layout is fixed. Any totals come
            // from rows built in BuildProfitCenter.
            SettingInfo = new PivotReportSettingInfo();
            SettingInfo.IsShowGrandTotal = false;
            SettingInfo.AllowExpand = false;
            // With ShowDirect 1 the profit centre levels run across the top and report items run
            // down the side. The else branch swaps the two axes.
            if (ShowDirect == 1)
            {
                #region 列
                foreach (DataColumn dataColumn in dTable.Columns)
                {
                    // Every generated hierarchy column and p_pnn start with "p_p", so each level
                    // becomes its own column field. p_pn was removed in BuildProfitCenter, so it
                    // never reaches this point.
                    if (dataColumn.ColumnName.ToUpperInvariant().StartsWith("P_P"))
                    {
                        // Every level column gets the same caption and sort order 0, so the levels
                        // are told apart only by their position.
                        TextField profitNameCol = new TextField();
                        profitNameCol.Key = dataColumn.ColumnName;
                        profitNameCol.FieldName = dataColumn.ColumnName;
                        profitNameCol.Name = new LocaleValue(ResManager.LoadKDString("利润中心", "003285000025142"/**利润中心**/, SubSystemType.FIN));
                        // 动态生成列字段
                        // 参数1：字段
                        // 参数2：排序顺序，从小到大排序
                        var profitCol = PivotReportSettingInfo.CreateColumnSettingField(profitNameCol, 0);
                        profitCol.IsShowTotal = false;
                        profitCol.IsAllowDrag = false;
                        SettingInfo.ColTitleFields.Add(profitCol);
                        SettingInfo.SelectedFields.Add(profitCol);
                    }
                }

                //选中列
                // 本期
                DecimalField thisPeriod = new DecimalField();
                //key跟报表统一的话就无需再  SettingInfo.TotalField属性赋值了
                thisPeriod.Key = "famount";
                thisPeriod.FieldName = "famount";
                thisPeriod.Name = new LocaleValue(ResManager.LoadKDString("本期", "003285000025143"/**本期**/, SubSystemType.FIN));
                // 动态生成列字段
                // 参数1：字段
                // 参数2：排序顺序，从小到大排序
                // 参数3： 取平均值、总数或最大值
                // 参数4： 金额格式   如：#,##0.#### ，只有数值字段需要
                var thisPeriodDataSetting = PivotReportSettingInfo.CreateDataSettingField(thisPeriod, 0, GroupSumType.SUM, digits);
                thisPeriodDataSetting.IsAllowDrag = false;
                thisPeriodDataSetting.IsShowTotal = false;
                SettingInfo.AggregateFields.Add(thisPeriodDataSetting);
                SettingInfo.SelectedFields.Add(thisPeriodDataSetting);

                // Each optional measure is added only when its flag is on, because the matching
                // column exists in the data only then. The order of famount, share, previous
                // amount, previous rate, prior-year amount and prior-year rate follows the column
                // order that GetCurReportData produces.
                if (samePeriod)
                {
                    DecimalField curPeriodRateColumn = new DecimalField();
                    curPeriodRateColumn.Key = curPeriodRate;
                    curPeriodRateColumn.FieldName = curPeriodRate;
                    curPeriodRateColumn.Name = new LocaleValue(ResManager.LoadKDString("同期比（%）", "003285000025144"/**同期比%****/, SubSystemType.FIN));
                    var curPeriodRateDataSetting = PivotReportSettingInfo.CreateDataSettingField(curPeriodRateColumn, 0, GroupSumType.SUM, digits);
                    curPeriodRateDataSetting.IsAllowDrag = false;
                    curPeriodRateDataSetting.IsShowTotal = false;
                    SettingInfo.AggregateFields.Add(curPeriodRateDataSetting);
                    SettingInfo.SelectedFields.Add(curPeriodRateDataSetting);
                }

                if (previousPeriod)
                {
                    DecimalField prePeriodDataColumn = new DecimalField();
                    prePeriodDataColumn.Key = prePeriodData;
                    prePeriodDataColumn.FieldName = prePeriodData;
                    prePeriodDataColumn.Name = new LocaleValue(ResManager.LoadKDString("上期", "003285000025145"/**上期**/, SubSystemType.FIN));
                    var prePeriodDataDataSetting = PivotReportSettingInfo.CreateDataSettingField(prePeriodDataColumn, 0, GroupSumType.SUM, digits);
                    prePeriodDataDataSetting.IsAllowDrag = false;
                    prePeriodDataDataSetting.IsShowTotal = false;
                    SettingInfo.AggregateFields.Add(prePeriodDataDataSetting);
                    SettingInfo.SelectedFields.Add(prePeriodDataDataSetting);

                    DecimalField prePeriodRateColumn = new DecimalField();
                    prePeriodRateColumn.Key = prePeriodRate;
                    prePeriodRateColumn.FieldName = prePeriodRate;
                    prePeriodRateColumn.Name = new LocaleValue(ResManager.LoadKDString("上期比（%）", "003285000025146"/**上期比%****/, SubSystemType.FIN));
                    var prePeriodRateDataSetting = PivotReportSettingInfo.CreateDataSettingField(prePeriodRateColumn, 0, GroupSumType.SUM, digits);
                    prePeriodRateDataSetting.IsAllowDrag = false;
                    prePeriodRateDataSetting.IsShowTotal = false;
                    SettingInfo.AggregateFields.Add(prePeriodRateDataSetting);
                    SettingInfo.SelectedFields.Add(prePeriodRateDataSetting);
                }

                if (previousPeriodYear)
                {
                    DecimalField yearDataColumn = new DecimalField();
                    yearDataColumn.Key = yearData;
                    yearDataColumn.FieldName = yearData;
                    yearDataColumn.Name = new LocaleValue(ResManager.LoadKDString("上年同期", "003285000025147"/**上年同期**/, SubSystemType.FIN));
                    var yearDataDataSetting = PivotReportSettingInfo.CreateDataSettingField(yearDataColumn, 0, GroupSumType.SUM, digits);
                    yearDataDataSetting.IsAllowDrag = false;
                    yearDataDataSetting.IsShowTotal = false;
                    SettingInfo.AggregateFields.Add(yearDataDataSetting);
                    SettingInfo.SelectedFields.Add(yearDataDataSetting);

                    DecimalField yearRateColumn = new DecimalField();
                    yearRateColumn.Key = yearRate;
                    yearRateColumn.FieldName = yearRate;
                    yearRateColumn.Name = new LocaleValue(ResManager.LoadKDString("上年同期比（%）", "003285000025148"/**上年同期比%****/, SubSystemType.FIN));
                    var yearRateDataSetting = PivotReportSettingInfo.CreateDataSettingField(yearRateColumn, 0, GroupSumType.SUM, digits);
                    yearRateDataSetting.IsAllowDrag = false;
                    yearRateDataSetting.IsShowTotal = false;
                    SettingInfo.AggregateFields.Add(yearRateDataSetting);
                    SettingInfo.SelectedFields.Add(yearRateDataSetting);
                }
                #endregion

                #region 行
                //行:序号
                TextField rowColumn = new TextField();
                rowColumn.Key = "frow";
                rowColumn.FieldName = "frow";
                rowColumn.Name = new LocaleValue(ResManager.LoadKDString("序号", "003285000025149"/**序号**/, SubSystemType.FIN));
                // frow holds the zero-padded item rank rebuilt in BuildProfitCenter. It takes sort
                // order 0, ahead of item name (1) and data type (2).
                var rowSetting = PivotReportSettingInfo.CreateColumnSettingField(rowColumn, 0);
                rowSetting.IsAllowDrag = false;
                rowSetting.IsShowTotal = false;
                SettingInfo.RowTitleFields.Add(rowSetting);
                SettingInfo.SelectedFields.Add(rowSetting);

                //行：项目
                TextField itemNameCol = new TextField();
                itemNameCol.Key = "FRPTSHOWNAME";
                itemNameCol.FieldName = "FRPTSHOWNAME";
                itemNameCol.Name = new LocaleValue(ResManager.LoadKDString("报表项目", "003285000025150"/**报表项目**/, SubSystemType.FIN));
                var itemSetting = PivotReportSettingInfo.CreateColumnSettingField(itemNameCol, 1);
                itemSetting.IsAllowDrag = false;
                itemSetting.IsShowTotal = false;
                SettingInfo.RowTitleFields.Add(itemSetting);
                SettingInfo.SelectedFields.Add(itemSetting);

                //行 ：项目数据类型
                TextField itemType = new TextField();
                itemType.Key = "FTYPENAME";
                itemType.FieldName = "FTYPENAME";
                itemType.Name = new LocaleValue(ResManager.LoadKDString("项目数据类型", "003285000011728"/**项目数据类型**/, SubSystemType.FIN));
                var itemTypeSetting = PivotReportSettingInfo.CreateColumnSettingField(itemType, 2);
                itemTypeSetting.IsShowTotal = false;
                itemTypeSetting.IsAllowDrag = false;
                SettingInfo.RowTitleFields.Add(itemTypeSetting);
                SettingInfo.SelectedFields.Add(itemTypeSetting);
                #endregion
            }
            else
            {
                #region 列
                // Same level-column loop as in the first branch, but here the levels become row
                // title fields.
                foreach (DataColumn dataColumn in dTable.Columns)
                {
                    if (dataColumn.ColumnName.ToUpperInvariant().StartsWith("P_P"))
                    {
                        TextField profitNameCol = new TextField();
                        profitNameCol.Key = dataColumn.ColumnName;
                        profitNameCol.FieldName = dataColumn.ColumnName;
                        profitNameCol.Name = new LocaleValue(ResManager.LoadKDString("利润中心", "003285000025142"/**利润中心**/, SubSystemType.FIN));
                        // 动态生成列字段
                        // 参数1：字段
                        // 参数2：排序顺序，从小到大排序
                        var profitCol = PivotReportSettingInfo.CreateColumnSettingField(profitNameCol, 0);
                        profitCol.IsShowTotal = false;
                        profitCol.IsAllowDrag = false;
                        SettingInfo.RowTitleFields.Add(profitCol);
                        SettingInfo.SelectedFields.Add(profitCol);
                    }
                }

                //选中列
                // 本期
                DecimalField thisPeriod = new DecimalField();
                thisPeriod.Key = "famount";
                thisPeriod.FieldName = "famount";
                thisPeriod.Name = new LocaleValue(ResManager.LoadKDString("本期", "003285000025143"/**本期**/, SubSystemType.FIN));
                // 动态生成列字段
                // 参数1：字段
                // 参数2：排序顺序，从小到大排序
                // 参数3： 取平均值、总数或最大值
                // 参数4： 金额格式   如：#,##0.#### ，只有数值字段需要
                var thisPeriodDataSetting = PivotReportSettingInfo.CreateDataSettingField(thisPeriod, 0, GroupSumType.SUM, digits);
                thisPeriodDataSetting.IsAllowDrag = false;
                thisPeriodDataSetting.IsShowTotal = false;
                SettingInfo.AggregateFields.Add(thisPeriodDataSetting);
                SettingInfo.SelectedFields.Add(thisPeriodDataSetting);

                if (samePeriod)
                {
                    DecimalField curPeriodRateColumn = new DecimalField();
                    curPeriodRateColumn.Key = curPeriodRate;
                    curPeriodRateColumn.FieldName = curPeriodRate;
                    curPeriodRateColumn.Name = new LocaleValue(ResManager.LoadKDString("同期比（%）", "003285000025144"/**同期比%****/, SubSystemType.FIN));
                    var curPeriodRateDataSetting = PivotReportSettingInfo.CreateDataSettingField(curPeriodRateColumn, 0, GroupSumType.SUM, digits);
                    curPeriodRateDataSetting.IsAllowDrag = false;
                    curPeriodRateDataSetting.IsShowTotal = false;
                    SettingInfo.AggregateFields.Add(curPeriodRateDataSetting);
                    SettingInfo.SelectedFields.Add(curPeriodRateDataSetting);
                }

                if (previousPeriod)
                {
                    DecimalField prePeriodDataColumn = new DecimalField();
                    prePeriodDataColumn.Key = prePeriodData;
                    prePeriodDataColumn.FieldName = prePeriodData;
                    prePeriodDataColumn.Name = new LocaleValue(ResManager.LoadKDString("上期", "003285000025145"/**上期**/, SubSystemType.FIN));
                    var prePeriodDataDataSetting = PivotReportSettingInfo.CreateDataSettingField(prePeriodDataColumn, 0, GroupSumType.SUM, digits);
                    prePeriodDataDataSetting.IsAllowDrag = false;
                    prePeriodDataDataSetting.IsShowTotal = false;
                    SettingInfo.AggregateFields.Add(prePeriodDataDataSetting);
                    SettingInfo.SelectedFields.Add(prePeriodDataDataSetting);

                    DecimalField prePeriodRateColumn = new DecimalField();
                    prePeriodRateColumn.Key = prePeriodRate;
                    prePeriodRateColumn.FieldName = prePeriodRate;
                    prePeriodRateColumn.Name = new LocaleValue(ResManager.LoadKDString("上期比（%）", "003285000025146"/**上期比%****/, SubSystemType.FIN));
                    var prePeriodRateDataSetting = PivotReportSettingInfo.CreateDataSettingField(prePeriodRateColumn, 0, GroupSumType.SUM, digits);
                    prePeriodRateDataSetting.IsAllowDrag = false;
                    prePeriodRateDataSetting.IsShowTotal = false;
                    SettingInfo.AggregateFields.Add(prePeriodRateDataSetting);
                    SettingInfo.SelectedFields.Add(prePeriodRateDataSetting);
                }

                if (previousPeriodYear)
                {
                    DecimalField yearDataColumn = new DecimalField();
                    yearDataColumn.Key = yearData;
                    yearDataColumn.FieldName = yearData;
                    yearDataColumn.Name = new LocaleValue(ResManager.LoadKDString("上年同期", "003285000025147"/**上年同期**/, SubSystemType.FIN));
                    var yearDataDataSetting = PivotReportSettingInfo.CreateDataSettingField(yearDataColumn, 0, GroupSumType.SUM, digits);
                    yearDataDataSetting.IsAllowDrag = false;
                    yearDataDataSetting.IsShowTotal = false;
                    SettingInfo.AggregateFields.Add(yearDataDataSetting);
                    SettingInfo.SelectedFields.Add(yearDataDataSetting);

                    DecimalField yearRateColumn = new DecimalField();
                    yearRateColumn.Key = yearRate;
                    yearRateColumn.FieldName = yearRate;
                    yearRateColumn.Name = new LocaleValue(ResManager.LoadKDString("上年同期比（%）", "003285000025148"/**上年同期比%****/, SubSystemType.FIN));
                    var yearRateDataSetting = PivotReportSettingInfo.CreateDataSettingField(yearRateColumn, 0, GroupSumType.SUM, digits);
                    yearRateDataSetting.IsAllowDrag = false;
                    yearRateDataSetting.IsShowTotal = false;
                    SettingInfo.AggregateFields.Add(yearRateDataSetting);
                    SettingInfo.SelectedFields.Add(yearRateDataSetting);
                }
                #endregion

                #region 行
                //行：项目
                TextField itemNameCol = new TextField();
                itemNameCol.Key = "FRPTSHOWNAME";
                itemNameCol.FieldName = "FRPTSHOWNAME";
                itemNameCol.Name = new LocaleValue(ResManager.LoadKDString("报表项目", "003285000025150"/**报表项目**/, SubSystemType.FIN));
                var itemSetting = PivotReportSettingInfo.CreateColumnSettingField(itemNameCol, 1);
                itemSetting.IsAllowDrag = false;
                itemSetting.IsShowTotal = false;
                // In this orientation item name and data type become column title fields. Data
                // type takes sort order 0 and item name 1.
                SettingInfo.ColTitleFields.Add(itemSetting);
                SettingInfo.SelectedFields.Add(itemSetting);

                //行 ：项目数据类型
                TextField itemType = new TextField();
                itemType.Key = "FTYPENAME";
                itemType.FieldName = "FTYPENAME";
                itemType.Name = new LocaleValue(ResManager.LoadKDString("项目数据类型", "003285000011728"/**项目数据类型**/, SubSystemType.FIN));
                var itemTypeSetting = PivotReportSettingInfo.CreateColumnSettingField(itemType, 0);
                itemTypeSetting.IsShowTotal = false;
                itemTypeSetting.IsAllowDrag = false;
                SettingInfo.ColTitleFields.Add(itemTypeSetting);
                SettingInfo.SelectedFields.Add(itemTypeSetting);
                #endregion
            }

            // The rows now live in the temp table, so the in-memory copy is released.
            dTable.Clear();
            dTable.Dispose();
            dTable = null;
        }

        #region 获取动态列明细表数据
        /// <summary>
        /// Queries the item data table for the chosen sheet, template, cycle, currency and amount
        /// unit. It returns one row per profit centre, item, data type and row number for the
        /// current period and, when enabled, for the previous period and for the same period a year
        /// earlier. It then adds zero rows, fills the share and change columns on current-period
        /// rows, deletes the rows of every other period and drops d_dn, FYEAR and FPERIOD. It also
        /// sets the option flags, showSubTotal, showAllTotal and level for the later steps.
        /// </summary>
        private DataTable GetCurReportData(IRptParams filter)
        {
            // 报表下的动态列明细表，跟随方案设置而存在，可能有【人力资源明细表】【人工费明细表】等，通过方案明细表获者具体的表名
            // 整个报表的计算方式即汇总方式(当月,[本单位、本单位及下级单位])，均是通过途径对这个表设置查询条件去，最后把结果填充到报表上
            // 报表体的性质是只读的，其数据的变更只能在相应的填报界面去修改
            if (null == param)
            {
                param = filter.FilterParameter.CustomFilter;
            }
            // 来自基础资料库的一行信息，
            long profitSystemId = Convert.ToInt64(param["PROFITSYSTEM_Id"]);
            string templateID = param["SAMPLERPT_Id"].ToString();
            // TABLS holds the sheet name that is matched against FSHEETNAME.
            string sheetName = param["TABLS"].ToString();
            int cycleId = Convert.ToInt32(param["CYCLEID"]);
            // For a daily cycle the year comes from RPTDATE but the period still comes from
            // RPTPERIOD; every other cycle reads both from RPTYEAR and RPTPERIOD. For the rest of
            // this method the local int year hides the localized year field.
            int year = 0, period = 0;
            switch (cycleId)
            {
                case (int)KDSEnums.enuCycle.Day:
                    var dtDate = Convert.ToDateTime(param["RPTDATE"]);
                    year = dtDate.Year;
                    period = Convert.ToInt32(param["RPTPERIOD"]);
                    break;
                default:
                    year = Convert.ToInt32(param["RPTYEAR"]);
                    period = Convert.ToInt32(param["RPTPERIOD"]);
                    break;
            }
            // The table to query depends on the year. The data version for that year gives
            // ItemDataFileTableModel, and its KDS_RptItemData is formatted into the SQL as
            // placeholder {3}.
            var dataVersion = ServiceFactory.GetKDSCommonService(ctx).GetItemDataFiledYear(ctx, year);
            ItemDataFileTableModel itemDataFileTableModel = new ItemDataFileTableModel(dataVersion);
            long currencyId = Convert.ToInt64(param["CURRENCYID_Id"]);
            // AMOUNTUNIT selects rows stored in that unit (FCURRUNITID). Amounts are filtered by
            // it, not converted.
            int amountUnit = Convert.ToInt32(param["AMOUNTUNIT"]);
            //处理按报表项目过滤
            var rptItem = param["RPTITEM"] as DynamicObjectCollection;
            string rptItemWhere = string.Empty;
            long[] itemArr = null;
            // With no items selected, no join is added and @FID is never passed. Otherwise the
            // distinct ids go in as one table-valued parameter joined as IDS, so an item picked
            // twice cannot double its rows.
            if (rptItem.Count > 0)
            {
                itemArr = rptItem.Select(p => Convert.ToInt64(p["RPTITEM_Id"])).Distinct().ToArray();
                string sqlWith = StringUtils.GetSqlWithCardinality(itemArr.Length, "@FID");
                rptItemWhere += " INNER JOIN " + sqlWith + " IDS ON IDS.FID=EM.FITEMID ";
            }

            // samePeriod needs no extra query rows, because the share is computed from
            // current-period data alone.
            samePeriod = Convert.ToBoolean(param["SAMEPERIOD"]);
            previousPeriod = Convert.ToBoolean(param["PREVIOUSPERIOD"]);
            // Each enabled comparison widens the period test with an OR, so one query returns the
            // current period plus those periods. The extra rows feed only the comparison columns
            // and are deleted at the end.
            string comparePeriodWhere = previousPeriod ? " OR (A.FYEAR=@FYEAR1 AND A.FPERIOD=@FPERIOD1)" : string.Empty;
            previousPeriodYear = Convert.ToBoolean(param["PREVIOUSPERIODYEAR"]);
            comparePeriodWhere += previousPeriodYear ? " OR (A.FYEAR=@FYEAR2 AND A.FPERIOD=@FPERIOD2)" : string.Empty;

            // The total and subtotal switches are kept for BuildProfitCenter, which acts on them
            // only in the ShowDirect 0 layout.
            showSubTotal = Convert.ToBoolean(param["SHOWSUBTOTAL"]);
            showAllTotal = Convert.ToBoolean(param["SHOWALLTOTAL"]);
            // A LEVELID equal to the profit-system id adds no centre filter. Any other value keeps
            // that centre and its direct children through @FPROFITCENTERID and
            // @FPARENTPROFITCENTERID, and those two parameters are bound only in that case.
            level = Convert.ToInt64(param["LEVELID"]);
            //增加判断，当选择上级利润中心是第一层利润中心时 导致计算的数据口径只取直接下级的合计
            //而不是全部  为第一层添加父id过滤。
            string levelWhere = profitSystemId != level ? " AND (R.FPROFITCENTERID=@FPROFITCENTERID OR R.FPARENTPROFITCENTERID=@FPARENTPROFITCENTERID) " : string.Empty;
            int lcid = ctx.UserLocale.LCID;
            StringBuilder strSql = new StringBuilder();
            // W keeps only centres of the chosen profit system that have at least one cost centre
            // link, and IT keeps only items found in some report of the chosen template.
            // T.FRPTTYPE is fixed to a single type, and {0} to {3} insert the level filter, the
            // item join, the comparison periods and the table name. Amounts are summed per centre,
            // item, year, period, data type and row, so each combination appears once. FROW is
            // returned as text and the result is ordered by that text.
            strSql.Append(string.Format(@"SELECT W.FPROFITCENTERID p_pn,W.FNAME p_pnn,A.FRPTITEMID d_dn,EM_L.FRPTSHOWNAME,SUM(A.FAMOUNT) famount,A.FYEAR,A.FPERIOD,TYPEL.FNAME FTYPENAME,TO_CHAR(A.FROW) FROW FROM {3} A
                            LEFT JOIN T_BD_RPTITEMDATATYPE_L TYPEL ON TYPEL.FDATATYPEID=A.FITEMDATATYPEID AND TYPEL.FLOCALEID=@FLOCID
                            LEFT JOIN T_KDS_RPT T ON A.FRPTID=T.FRPTID
                            INNER JOIN (SELECT DISTINCT R.FPROFITCENTERID,RL.FNAME FROM T_BD_PROFITSYSTEM M 
                            LEFT JOIN T_BD_PROFITCENTER R ON M.FPROFITSYSTEMID=R.FPROFITSYSTEMID {0}
                            LEFT JOIN T_BD_PROFITCENTER_L RL ON (RL.FPROFITCENTERID=R.FPROFITCENTERID AND RL.FLOCALEID=@FLOCALEID)
                            LEFT JOIN T_BD_PROFITCBCENTER CBR ON CBR.FPROFITCENTERID=R.FPROFITCENTERID WHERE M.FPROFITSYSTEMID=@FPROFITSYSTEMID AND CBR.FCOSTCENTERID IS NOT NULL) W ON W.FPROFITCENTERID=A.FPROFITCENTERID
							INNER JOIN (SELECT DISTINCT A.FRPTITEMID FROM {3} A LEFT JOIN T_KDS_RPT T ON A.FRPTID=T.FRPTID WHERE T.FSAMPLEID=@FSAMPLEID) IT ON IT.FRPTITEMID=A.FRPTITEMID
                            LEFT JOIN T_BD_RPTITEM EM ON EM.FITEMID=A.FRPTITEMID {1}
                            LEFT JOIN T_BD_RPTITEM_L EM_L ON  EM_L.FITEMID=EM.FITEMID AND EM_L.FLOCALEID=@FLCID
                            WHERE A.FSHEETNAME=@FSHEETNAME AND T.FRPTTYPE=51 AND ((A.FYEAR=@FYEAR AND A.FPERIOD=@FPERIOD) {2}) AND A.FCYCLEID=@FCYCLEID AND A.FCURRENCYID=@FCURRENCYID 
                            AND A.FCURRUNITID=@FCURRUNITID", levelWhere, rptItemWhere, comparePeriodWhere, itemDataFileTableModel.KDS_RptItemData));
            strSql.Append(" GROUP BY W.FPROFITCENTERID,W.FNAME,A.FRPTITEMID,EM_L.FRPTSHOWNAME,A.FYEAR,A.FPERIOD,TYPEL.FNAME,A.FROW");
            strSql.Append(" ORDER BY FROW");
            List<SqlParam> sqlParam = new List<SqlParam>();
            // The user's locale id is bound three times under different names (@FLOCID, @FLOCALEID
            // and @FLCID), once for each join that picks a language row.
            sqlParam.Add(new SqlParam("@FLOCID", KDDbType.Int16, lcid));
            if (profitSystemId != level)
            {
                sqlParam.Add(new SqlParam("@FPROFITCENTERID", KDDbType.Int64, level));
                sqlParam.Add(new SqlParam("@FPARENTPROFITCENTERID", KDDbType.Int64, level));
            }
            sqlParam.Add(new SqlParam("@FLOCALEID", KDDbType.Int16, lcid));
            sqlParam.Add(new SqlParam("@FPROFITSYSTEMID", KDDbType.Int64, profitSystemId));
            sqlParam.Add(new SqlParam("@FSAMPLEID", KDDbType.AnsiString, templateID));
            if (rptItem.Count > 0)
            {
                sqlParam.Add(new SqlParam("@FID", KDDbType.udt_inttable, itemArr));
            }
            sqlParam.Add(new SqlParam("@FLCID", KDDbType.Int32, lcid));
            sqlParam.Add(new SqlParam("@FSHEETNAME", KDDbType.String, sheetName));
            sqlParam.Add(new SqlParam("@FYEAR", KDDbType.Int16, year));
            sqlParam.Add(new SqlParam("@FPERIOD", KDDbType.Int16, period));
            // previousYearPeriod is computed even when previousPeriod is off. The zero-row fill
            // below always reads it, and with the option off that query returned no
            // previous-period rows, so the fill adds nothing.
            Tuple<int, int> previousYearPeriod = CommonHelper.GetPreviousYearAndPeriod((KDSEnums.enuCycle)cycleId, year, period);
            if (previousPeriod)
            {
                sqlParam.Add(new SqlParam("@FYEAR1", KDDbType.Int16, previousYearPeriod.Item1));
                sqlParam.Add(new SqlParam("@FPERIOD1", KDDbType.Int16, previousYearPeriod.Item2));
            }

            if (previousPeriodYear)
            {
                // The prior-year comparison uses the same period number one year back: year Y,
                // period 3 is compared with year Y-1, period 3.
                sqlParam.Add(new SqlParam("@FYEAR2", KDDbType.Int16, year - 1));
                sqlParam.Add(new SqlParam("@FPERIOD2", KDDbType.Int16, period));
            }
            sqlParam.Add(new SqlParam("@FCYCLEID", KDDbType.Int16, cycleId));
            sqlParam.Add(new SqlParam("@FCURRENCYID", KDDbType.Int64, currencyId));
            sqlParam.Add(new SqlParam("@FCURRUNITID", KDDbType.Int16, amountUnit));
            // This table holds rows of every fetched period, and FYEAR and FPERIOD tell them apart
            // for the calculations below.
            var dTable = DBUtils.ExecuteDataSet(ctx, strSql.ToString(), sqlParam).Tables[0];
            //计算列号、同期、上年同期、上期数据
            var dataItem = dTable.AsEnumerable();
            // colIndex is the position of d_dn. The comparison columns are placed at fixed offsets
            // from it so that, once d_dn, FYEAR and FPERIOD are removed, they sit right after
            // famount.
            var colIndex = dTable.Columns.IndexOf("d_dn");
            // Distinct item and data-type pairs over all fetched periods. Each pair is one group
            // in the share calculation.
            var allDataItems = dataItem.Select(p => p["d_dn"].ToString() + "_" + p["FTYPENAME"].ToString()).Distinct().ToList();
            //取查询年月的数据
            var thisPeriodData = dataItem.Where(x => Convert.ToInt32(x["FYEAR"]) == year && Convert.ToInt32(x["FPERIOD"]) == period);
            // Materialized with ToList now, so it lists only the centre, item and type keys the
            // query returned for the current period, before any zero rows exist.
            var thisDataItems = thisPeriodData.Select(thisPeriod => thisPeriod["p_pn"].ToString() + "_" + thisPeriod["d_dn"].ToString() + "_" + thisPeriod["FTYPENAME"].ToString()).Distinct().ToList();  //项目级别及项目数据类型去重
            // Previous-period rows are found by the year and period pair from
            // GetPreviousYearAndPeriod.
            var prePeriodRows = dataItem.Where(prePeriod => Convert.ToInt32(prePeriod["FYEAR"]) == previousYearPeriod.Item1 && Convert.ToInt32(prePeriod["FPERIOD"]) == previousYearPeriod.Item2);
            var preDataItems = prePeriodRows.Select(prePeriod => prePeriod["p_pn"].ToString() + "_" + prePeriod["d_dn"].ToString() + "_" + prePeriod["FTYPENAME"].ToString()).Distinct().ToList();   //项目级别及项目数据类型去重
            // Each centre, item and type that has a previous-period row but no current one gets a
            // current-period row with famount 0, copying the names and the row number, so its
            // previous-period comparison still shows. Only the previous period is filled this way;
            // combinations that appear only in the prior year get no row.
            foreach (var missingKey in preDataItems.Where(preData => !thisDataItems.Contains(preData)))
            {
                // Splits each key on '_' back into centre id, item id and type name.
                var keyParts = missingKey.Split('_');
                //表示上期不为空，同期数据为空
                var prePeriodMatches = dataItem.Where(p => p["p_pn"].ToString() == keyParts[0] && p["d_dn"].ToString() == keyParts[1] && p["FTYPENAME"].ToString() == keyParts[2] && Convert.ToInt32(p["FYEAR"]) == previousYearPeriod.Item1 && Convert.ToInt32(p["FPERIOD"]) == previousYearPeriod.Item2);
                var zeroRow = prePeriodMatches.Select(dr =>
                {
                    var drHaveZero = dTable.NewRow();
                    drHaveZero["p_pn"] = dr["p_pn"];
                    drHaveZero[p_pnn] = dr[p_pnn];
                    drHaveZero["d_dn"] = dr["d_dn"];
                    drHaveZero["FRPTSHOWNAME"] = dr["FRPTSHOWNAME"];
                    drHaveZero["famount"] = 0;
                    drHaveZero["FYEAR"] = year;
                    drHaveZero["FPERIOD"] = period;
                    drHaveZero["FTYPENAME"] = dr["FTYPENAME"];
                    // frow and the query's FROW are the same column, because DataTable column
                    // lookup ignores case when only one column matches.
                    drHaveZero["frow"] = dr["frow"];
                    return drHaveZero;
                }).FirstOrDefault();
                // prePeriodMatches holds at least one row here, since its key came from
                // prePeriodRows. So FirstOrDefault returns a row and not null.
                dTable.Rows.Add(zeroRow);
            }

            //同期比：各利润中心占同一报表项目合计的比例
            if (samePeriod)
            {
                // The new column is DBNull on every row. Only current-period rows get a value
                // below, and the correction step relies on that to pick its rows.
                dTable.Columns.Add(curPeriodRate, typeof(decimal));
                dTable.Columns[curPeriodRate].SetOrdinal(colIndex + 3);
                Dictionary<string, decimal> itemSums = new Dictionary<string, decimal>();
                // allDataItems is distinct, so Add never meets the same key twice.
                foreach (var item in allDataItems)
                {
                    var itemKeys = item.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                    // The sum covers current-period rows of every centre, so each share is that
                    // centre's part of the item's total.
                    itemSums.Add(item, dataItem.Where(p => Convert.ToInt64(p["d_dn"]) == Convert.ToInt64(itemKeys[0]) && p["FTYPENAME"].ToString() == itemKeys[1] && Convert.ToInt32(p["FYEAR"]) == year && Convert.ToInt32(p["FPERIOD"]) == period).Sum(w => Convert.ToDecimal(w["famount"])));
                }

                decimal itemSum = 0;
                // When a key is missing, TryGetValue leaves itemSum at 0, which gives the row a
                // share of 0.
                foreach (DataRow drThis in thisPeriodData)
                {
                    itemSums.TryGetValue(drThis["d_dn"].ToString() + "_" + drThis["FTYPENAME"].ToString(), out itemSum);
                    // Example: centres with 30 and 70 of an item totalling 100 get 30.00 and
                    // 70.00. A zero total gives 0 to every row of that item.
                    drThis[curPeriodRate] = itemSum != 0 ? MathUtil.Round(Convert.ToDecimal(drThis["famount"]) / itemSum * 100, 2) : 0;
                }

                //比例合计不为100时，差额调整到比例最大的行
                foreach (var item in itemSums.Keys)
                {
                    var itemKeys = item.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                    // Only rows that hold a share value, which are the current-period rows, take
                    // part.
                    var rateRows = dataItem.Where(w => w[curPeriodRate] != DBNull.Value && w["d_dn"].ToString() == itemKeys[0] && w["FTYPENAME"].ToString() == itemKeys[1]);
                    if (rateRows.Count() != 0)
                    {
                        var rateSum = rateRows.Sum(p => Convert.ToDecimal(p[curPeriodRate]));
                        // Rounding can leave the shares of an item off 100, and the first row
                        // holding the largest share absorbs the difference. Example: three equal
                        // amounts give 33.33 each, summing to 99.99, so that row becomes 33.33 +
                        // 100 − 99.99 = 33.34; a sum of 100.01 lowers it by 0.01 instead. Groups
                        // whose shares sum to zero or less are left unchanged.
                        if (rateSum > 0 && rateSum != 100)
                        {
                            var maxVal = rateRows.Max(p => Convert.ToDecimal(p[curPeriodRate]));
                            rateRows.FirstOrDefault(w => Convert.ToDecimal(w[curPeriodRate]) == maxVal)[curPeriodRate] = rateSum > 100 ? maxVal - rateSum + 100 : maxVal + 100 - rateSum;
                        }
                    }
                }
            }

            //上期
            if (previousPeriod)
            {
                // Previous amount and previous rate sit at offsets 4 and 5 from d_dn, right after
                // the share column.
                dTable.Columns.Add(prePeriodData, typeof(decimal));
                dTable.Columns[prePeriodData].SetOrdinal(colIndex + 4);
                dTable.Columns.Add(prePeriodRate, typeof(decimal));
                dTable.Columns[prePeriodRate].SetOrdinal(colIndex + 5);
                // Previous-period rows are collected as PreSumCal values. Field<T> reads p_pn and
                // d_dn as int and famount as decimal, so the stored values must be of those types.
                var preSums = dataItem.Where(x => Convert.ToInt32(x["FYEAR"]) == previousYearPeriod.Item1 && Convert.ToInt32(x["FPERIOD"]) == previousYearPeriod.Item2)
                    .Select(x => new PreSumCal { Profit = x.Field<int>("p_pn"), Item = x.Field<int>("d_dn"), ItemType = x.Field<string>("FTYPENAME"), Amount = x.Field<decimal>("famount") }).ToList();
                foreach (DataRow drThis in thisPeriodData)
                {
                    var preSum = preSums.Where(p => p.Profit == Convert.ToInt32(drThis["p_pn"]) && p.Item == Convert.ToInt32(drThis["d_dn"]) && p.ItemType == drThis["FTYPENAME"].ToString()).Sum(w => w.Amount);
                    drThis[prePeriodData] = preSum;
                    // Change against the previous period in percent, rounded to 2 places. Current
                    // 120 against 100 gives 20.00, and a zero-filled row of 0 against 50 gives
                    // −100.00. A previous amount of 0 gives 0.
                    drThis[prePeriodRate] = preSum != 0 ? MathUtil.Round((Convert.ToDecimal(drThis["famount"]) - preSum) / preSum * 100, 2) : 0;
                }
            }

            //上年同期
            if (previousPeriodYear)
            {
                dTable.Columns.Add(yearData, typeof(decimal));
                dTable.Columns[yearData].SetOrdinal(colIndex + 6);
                dTable.Columns.Add(yearRate, typeof(decimal));
                dTable.Columns[yearRate].SetOrdinal(colIndex + 7);
                // Same calculation as for the previous period, matched on year − 1 and the same
                // period number. Its columns go at offsets 6 and 7.
                var yearSums = dataItem.Where(x => Convert.ToInt32(x["FYEAR"]) == year - 1 && Convert.ToInt32(x["FPERIOD"]) == period)
                    .Select(x => new PreSumCal { Profit = x.Field<int>("p_pn"), Item = x.Field<int>("d_dn"), ItemType = x.Field<string>("FTYPENAME"), Amount = x.Field<decimal>("famount") }).ToList();
                foreach (DataRow drThis in thisPeriodData)
                {
                    var yearSum = yearSums.Where(p => p.Profit == Convert.ToInt32(drThis["p_pn"]) && p.Item == Convert.ToInt32(drThis["d_dn"]) && p.ItemType == drThis["FTYPENAME"].ToString()).Sum(w => w.Amount);
                    drThis[yearData] = yearSum;
                    drThis[yearRate] = yearSum != 0 ? MathUtil.Round((Convert.ToDecimal(drThis["famount"]) - yearSum) / yearSum * 100, 2) : 0;
                }
            }

            //只保留查询年月的数据
            var otherPeriodData = dataItem.Where(x => Convert.ToInt32(x["FYEAR"]) != year || Convert.ToInt32(x["FPERIOD"]) != period);
            foreach (DataRow drDel in otherPeriodData)
            {
                drDel.Delete();
            }
            dTable.AcceptChanges();
            // d_dn, FYEAR and FPERIOD were needed only for matching. The returned table holds
            // p_pn, p_pnn, FRPTSHOWNAME, famount, the enabled comparison columns, FTYPENAME and
            // FROW, in that order.
            dTable.Columns.Remove("d_dn");
            dTable.Columns.Remove("FYEAR");
            dTable.Columns.Remove("FPERIOD");

            return dTable;
        }
        /// <summary>
        /// 动态生成临时表
        /// </summary>
        /// <param name="tempTableName"></param>
        /// <param name="dTable"></param>
        private void CreateDynamicTempTable(string tempTableName, DataTable dTable)
        {
            // Creates the report temp table to match the DataTable. It adds one NVARCHAR(80)
            // column for each column starting with "p_p", which covers the level columns and
            // p_pnn. Then come item name, amount, each enabled comparison column as
            // DECIMAL(23,10), data type, frow when present and FIDENTITYID, all named exactly as
            // in the DataTable.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("create table {0} (", tempTableName);
            foreach (DataColumn c in dTable.Columns)
            {
                if (c.ColumnName.ToUpperInvariant().StartsWith("P_P"))
                {
                    strSql.Append(c.ColumnName + " NVARCHAR(80),");
                }
            }

            strSql.Append("FRPTSHOWNAME NVARCHAR(255),");
            strSql.Append("famount DECIMAL(23,10),");
            if (samePeriod)
            {
                strSql.AppendFormat("{0} DECIMAL(23,10),", curPeriodRate);
            }

            if (previousPeriod)
            {
                strSql.AppendFormat("{0} DECIMAL(23,10),", prePeriodData);
                strSql.AppendFormat("{0} DECIMAL(23,10),", prePeriodRate);
            }

            if (previousPeriodYear)
            {
                strSql.AppendFormat("{0} DECIMAL(23,10),", yearData);
                strSql.AppendFormat("{0} DECIMAL(23,10),", yearRate);
            }

            strSql.Append("ftypename NVARCHAR(255),");

            if (dTable.Columns.Contains("frow"))
            {
                // frow is created whenever the data still holds it: the subtotal step of the row
                // layout removes it, a row layout without subtotals keeps it.
                strSql.Append("frow VARCHAR(80),");
            }

            // FIDENTITYID ends the list without a trailing comma and closes the statement. It
            // receives the row numbers set in BuildProfitCenter.
            strSql.Append("FIDENTITYID INT);");
            DBUtils.Execute(ctx, strSql.ToString());
        }

        /// <summary>
        /// 构建利润中心节点数据
        /// </summary>
        /// <param name="dataResult"></param>
        /// <param name="profitSystemId"></param>
        /// <returns></returns>
        private DataTable BuildProfitCenter(DataTable dataResult, long profitSystemId)
        {
            // Loads the profit system with its centre entries (ProfitCenterEntity). Every parent
            // lookup in this class searches these entries by Id and reads ParentProfitCenterId_Id.
            FormMetadata profitMeta = (FormMetadata)MetaDataServiceHelper.Load(ctx, "BD_ProfitSystem");
            DynamicObject profitSystemDy = BusinessDataServiceHelper.LoadFromCache(ctx, new object[]
            {
                profitSystemId
            }, profitMeta.BusinessInfo.GetDynamicObjectType()).FirstOrDefault();
            DynamicObjectCollection dyColProfit = profitSystemDy["ProfitCenterEntity"] as DynamicObjectCollection;

            var profitList = from p in dataResult.AsEnumerable()
                             select Convert.ToInt64(p["p_pn"]);

            // Only centres present in the data are considered when looking for the deepest one.
            List<long> profitIds = profitList.Distinct().ToList();
            List<long> longestChain = new List<long>();
            //先找到利润中心最大的那个利润中心并得到它的下级利润中心数量（树结构）
            foreach (long i in profitIds)
            {
                // The longest parent chain wins, and on a tie the first centre met is kept, since
                // only a strictly longer chain replaces it. That chain fixes how many level
                // columns are created and what they are named.
                var parentChain = new List<long>();
                // GetParentChain fills the list with the parent, grandparent and so on, always
                // ending with 0. For example, centre 5 under 3, with 3 at the top, yields [3, 0].
                GetParentChain(i, dyColProfit, parentChain);

                //跟最大值相比较
                if (parentChain.Count > longestChain.Count)
                {
                    longestChain = parentChain;
                }
            }

            //利润中心列存在多个利润中心节点？？
            Dictionary<string, string> dicProfit = new Dictionary<string, string>();
            //p_p0 是数据表中存在的特定字段。
            dicProfit.Add("p_p0", profitSystemDy["Name"].ToString());
            // The name lookup is keyed by "p_p" plus an id. p_p0 gives the profit system's name
            // for chains ending at 0, and each centre that is the parent of another adds its own
            // name. Leaf centres are not included, because their names come from p_pnn.
            var parentProfits = dyColProfit.Select(p => Convert.ToInt64(p["ParentProfitCenterId_Id"])).Where(w => w != 0).Distinct().ToList();
            foreach (var parentProfit in parentProfits)
            {
                dicProfit.Add(string.Format("p_p{0}", parentProfit), dyColProfit.Where(p => Convert.ToInt64(p["Id"]) == parentProfit).Select(w => w["ProfitCenterName"].ToString()).FirstOrDefault());
            }

            // Level columns are inserted right after p_pn in chain order: for chain [3, 0] the
            // table becomes p_pn, p_p3, p_p0, p_pnn and so on.
            var proColIndex = dataResult.Columns["p_pn"].Ordinal;
            //在获取最大下级节点信息后，添加列至报表数据集，最大下级节点数量
            foreach (long s in longestChain)
            {
                // Each level column is typed string; it first holds ancestor ids as text and later
                // holds names.
                dataResult.Columns.Add(string.Format("p_p{0}", s.ToString()), typeof(string));
                dataResult.Columns[string.Format("p_p{0}", s.ToString())].SetOrdinal(proColIndex = proColIndex + 1);
            }

            // profitColumns was emptied at the start of BuilderReportSqlAndTempTable, so this scan
            // fills it with the generated level columns in their current order, such as [p_p3,
            // p_p0]. Later calls return this same list.
            profitColumns = GetProfitColumns(dataResult);

            // Fills each row's levels by climbing one parent per column, reading columns by
            // position: 0 is p_pn and the next ones are the level columns. The parent of the value
            // found is written into the column named after that parent or, when no such column
            // exists, into the column at the same depth. Example with chain [3, 0]: centre 5 under
            // 3 writes "3" into p_p3, then the "3" read from p_p3 writes "0" into p_p0. Centre 7
            // directly under the root writes "0" into p_p0 and leaves p_p3 empty.
            foreach (DataRow drNum in dataResult.Rows)
            {
                for (int i = 0; i < profitColumns.Count; i++)
                {
                    if (drNum[i] != DBNull.Value)
                    {
                        // p_pn是一个利润中心的id  drNum是工作表中一行的数据，取出id的这一列数据。
                        var proColName = dyColProfit.Where(p => Convert.ToInt64(p["Id"]) == Convert.ToInt64(drNum[i])).Select(w => w["ParentProfitCenterId_Id"].ToString()).FirstOrDefault();

                        if (dataResult.Columns.Contains("p_p" + proColName))
                        {
                            drNum["p_p" + proColName] = proColName;
                        }
                        else
                        {
                            // A parent without a column of its own, such as centre 4 under the
                            // root while the chain is [3, 0], goes into p_p3, the column at the
                            // same depth.
                            var sameParentCol = GetSameParentProfit(Convert.ToInt64(proColName), dataResult, dyColProfit);
                            drNum[sameParentCol] = proColName;
                        }
                    }
                }
            }

            //将上级利润中心的id替换为名称
            foreach (DataRow drName in dataResult.Rows)
            {
                for (int i = 0; i < profitColumns.Count; i++)
                {
                    // Level values are still ids as text. They are replaced by names from
                    // dicProfit, each with a leading space, and "0" maps to the profit system's
                    // name through p_p0.
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(drName[profitColumns[i]]))
                    {
                        string profitName = string.Empty;
                        dicProfit.TryGetValue("p_p" + drName[profitColumns[i]], out profitName);
                        drName[profitColumns[i]] = " " + profitName;
                    }
                }
            }

            //移除掉以前的p_pn 
            dataResult.Columns.Remove("p_pn");

            #region   将生成的列移到前面，向左移动
            // Moves the level columns to the front with the root level first. For [3, 0], p_p0
            // goes to position 0 and p_p3 to 1, giving p_p0, p_p3, p_pnn and so on. The order
            // inside profitColumns itself stays as it was.
            for (int i = longestChain.Count; i > 0; i--)
            {
                dataResult.Columns["p_p" + longestChain[i - 1].ToString()].SetOrdinal(longestChain.Count - i);
            }
            //处理小计，不然会出现sql错误
            int maxLength = dataResult.Columns[p_pnn].Ordinal;
            foreach (DataRow drs in dataResult.Rows)
            {
                bool first = true;
                // A centre with a shorter chain leaves its deeper levels empty. Its own name moves
                // into the first empty level and p_pnn is cleared, so names line up by depth, and
                // any later empty levels stay DBNull. Example: centre 7 under the root ends as
                // p_p0 " system name", p_p3 " name of 7" and an empty p_pnn.
                for (int i = 0; i < maxLength; i++)
                {
                    if (drs[i] == DBNull.Value)
                    {
                        if (first)
                        {
                            first = false;
                            drs[i] = " " + drs[p_pnn];
                            drs[p_pnn] = DBNull.Value;

                            continue;
                        }

                        drs[i] = DBNull.Value;
                    }
                }
                // When p_pnn still holds a name, it gets the same leading space as the level
                // names.
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(drs[p_pnn]))
                {
                    drs[p_pnn] = " " + drs[p_pnn];
                }
            }
            #endregion

            #region 处理小计合计的时候不要往表格中插入新行
            //只有直接下级，才添加小计合计
            IEnumerable<DataRow> totalRows = null;
            // Total rows are built only in the ShowDirect 0 layout with the total option on. There
            // is one row per item name and data type, labelled with the localized total word in
            // p_p0 and with the other levels left empty.
            if (this.ShowDirect == 0 && showAllTotal)
            {
                // GroupBy reads all source rows before it yields the first group, so adding the
                // new rows in the loop below does not feed them back into the grouping.
                totalRows = dataResult.AsEnumerable().GroupBy(r => new
                {
                    //按报表项目、数据类型分组
                    FRPTSHOWNAME = r["FRPTSHOWNAME"].ToString(),
                    FTYPENAME = r["FTYPENAME"].ToString()
                }).Select(p =>
                {
                    var dr = dataResult.NewRow();
                    dr["p_p0"] = this.allTotal;
                    dr["FRPTSHOWNAME"] = p.Select(x => x["FRPTSHOWNAME"].ToString()).FirstOrDefault();

                    var sum = p.Sum(x => Convert.ToDecimal(x["famount"]));

                    dr["famount"] = sum;


                    if (this.samePeriod)
                    {
                        // Shares of all centres are added up, so an item whose shares were
                        // corrected to 100 in GetCurReportData shows 100 here.
                        dr[curPeriodRate] = p.Sum(x => Convert.ToDecimal(x[curPeriodRate]));
                    }

                    if (this.previousPeriod)
                    {
                        var prePeriod = p.Sum(x => Convert.ToDecimal(x[prePeriodData]));

                        dr[prePeriodData] = prePeriod;
                        // Change rates are recomputed from the summed amounts, not summed
                        // themselves: a total of 150 against a previous total of 120 gives 25.00.
                        dr[prePeriodRate] = prePeriod != 0
                            ? MathUtil.Round((sum - prePeriod) / prePeriod * 100, 2)
                            : 0;
                    }

                    if (this.previousPeriodYear)
                    {
                        var yearPeriod = p.Sum(x => Convert.ToDecimal(x[yearData]));

                        dr[yearData] = yearPeriod;
                        dr[yearRate] = yearPeriod != 0
                            ? MathUtil.Round((sum - yearPeriod) / yearPeriod * 100, 2)
                            : 0;
                    }

                    dr["FTYPENAME"] = p.Select(x => x["FTYPENAME"].ToString()).FirstOrDefault();

                    return dr;
                });
                foreach (var dr in totalRows)
                {
                    dataResult.Rows.Add(dr);
                }
            }
            
            // Subtotals are computed in SQL. The rows, total rows included, are copied into a
            // second temp table, one GROUP BY per level is joined by UNION, and each result row is
            // added back to the table.
            if (ShowDirect == 0 && showSubTotal)
            {
                // The row layout does not use frow. It is removed so the table matches the temp
                // table DynamicTempTable creates, which has no frow.
                dataResult.Columns.Remove("frow");
                // DynamicTempTable creates the same columns as CreateDynamicTempTable except frow
                // and FIDENTITYID, neither of which exists in the DataTable at this point.
                var tempTableName = CommonFunction.GetTempTableName(ctx);
                DynamicTempTable(tempTableName, dataResult);
                dataResult.TableName = tempTableName;
                DBUtils.BulkInserts(ctx, dataResult);

                var sb = new StringBuilder();
                List<string> colNames = new List<string>();
                // colNames lists the level columns from the root down, reversing the cached order,
                // and ends with p_pnn; for chain [3, 0] it is p_p0, p_p3, p_pnn. strWhere is the
                // same list as a comma-terminated string.
                for (int i = profitColumns.Count; i > 0; i--)
                {
                    colNames.Add(profitColumns[i-1]);
                }
                colNames.Add(p_pnn);

                string strWhere = string.Join(",", colNames) + ",";

                // Builds one SELECT per column, from p_pnn up to the second column; the root
                // column gets no subtotal, that role falling to the total rows. In each SELECT the
                // current column is replaced by the subtotal word, the columns to its left are
                // grouped on, and blanks pad the rest so every arm returns colNames.Count leading
                // columns, as UNION requires. For p_p0, p_p3, p_pnn the first arm gives p_p0, p_p3
                // and the subtotal word, and the second gives p_p0, the subtotal word and ''.
                for (int i = colNames.Count; i > 1; i--)
                {
                    if (i != colNames.Count)
                    {
                        sb.Append("UNION ");
                    }

                    // The number of blank columns is colNames.Count − i, which is zero for the
                    // first arm.
                    var blankColumn = GetBlankColumn(i - 1, colNames.Count - 1);
                    sb.AppendFormat("SELECT {0}{1} FRPTSHOWNAME,SUM(FAMOUNT) FAMOUNT,",
                        strWhere.Replace(colNames[i - 1] + ",", "'" + this.subTotal + "' SubTotal,"), blankColumn);//替换掉该列中的列 
                    if (this.samePeriod)
                    {
                        sb.AppendFormat("SUM({0}) {0},", curPeriodRate);
                    }

                    if (this.previousPeriod)
                    {
                        sb.AppendFormat("SUM({0}) {0},", prePeriodData);
                        // Rates are recomputed from the summed amounts, without rounding, and are
                        // 0 where the compared sum is 0.
                        sb.AppendFormat(" CASE WHEN  SUM({0})=0 THEN 0 ELSE (SUM(FAMOUNT)-SUM({0}))*100/SUM({0}) END {1},",
                            prePeriodData, prePeriodRate);
                    }

                    if (this.previousPeriodYear)
                    {
                        sb.AppendFormat("SUM({0}) {0},", yearData);
                        sb.AppendFormat("CASE WHEN SUM({0})=0 THEN 0 ELSE (SUM(FAMOUNT)-SUM({0}))*100/SUM({0}) END {1},",
                            yearData, yearRate);
                    }

                    sb.Append("FTYPENAME ");

                    // Drops the current column from strWhere, so the next arm groups on one column
                    // fewer.
                    strWhere = strWhere.Replace(colNames[i - 1] + ",", "");
                    //替换掉小计所用的列中名 
                    sb.AppendFormat("FROM {0} ", tempTableName);
                    // Leaves out the total rows, which were inserted before the copy and carry the
                    // total word in the root column. It also leaves out rows whose current column
                    // is null or a single space.
                    sb.AppendFormat("WHERE {0}!='{1}' ",
                        colNames[0], allTotal);
                    sb.AppendFormat("AND ISNULL({0},' ')!=' ' ",
                        colNames[i - 1]);
                    sb.AppendFormat("GROUP BY {0} FRPTSHOWNAME,FTYPENAME ", strWhere);
                }

                if (sb.Length > 0)
                {
                    // Each row returned by the UNION becomes a new DataTable row.
                    var reader = DBUtils.ExecuteDynamicObject(ctx, sb.ToString());
                    foreach (var dy in reader)
                    {
                        var drSub = dataResult.NewRow();
                        for (int i = 0; i < colNames.Count; i++)
                        {
                            // The leading colNames.Count values of each result row are copied by
                            // position. This matches the table because the level columns and p_pnn
                            // now come first, and empty values become empty strings.
                            drSub[i] = ObjectUtils.IsNullOrEmptyOrWhiteSpace(dy[i]) ? string.Empty : dy[i].ToString();
                        }

                        drSub["FRPTSHOWNAME"] = dy["FRPTSHOWNAME"].ToString();
                        // The amount is rounded to 2 places, while the rates are kept as the query
                        // returned them.
                        drSub["FAMOUNT"] = MathUtil.Round(Convert.ToDecimal(dy["FAMOUNT"]), 2);
                        if (this.samePeriod)
                        {
                            drSub[curPeriodRate] = Convert.ToDecimal(dy[curPeriodRate]);
                        }

                        if (this.previousPeriod)
                        {
                            drSub[prePeriodData] = Convert.ToDecimal(dy[prePeriodData]);
                            drSub[prePeriodRate] = Convert.ToDecimal(dy[prePeriodRate]);
                        }

                        if (this.previousPeriodYear)
                        {
                            drSub[yearData] = Convert.ToDecimal(dy[yearData]);
                            drSub[yearRate] = Convert.ToDecimal(dy[yearRate]);
                        }

                        drSub["FTYPENAME"] = dy["FTYPENAME"].ToString();
                        dataResult.Rows.Add(drSub);
                    }
                }

                colNames.Remove(p_pnn);
                // The helper temp table is dropped once its results have been read.
                CommonFunction.DropTempTable(ctx, tempTableName);
            }
            #endregion
            #region 增加行号
            //增加行号，在维度行用到
            dataResult.Columns.Add("FIDENTITYID", typeof(Int32));
            // FIDENTITYID numbers the rows from 1 in their final order, with total and subtotal
            // rows last.
            for (int i = 1; i <= dataResult.Rows.Count; i++)
            {
                dataResult.Rows[i - 1]["FIDENTITYID"] = i;
            }
            #endregion

            #region 重置行序号
            // For ShowDirect 1, frow is replaced by the rank of each item name in numeric frow
            // order, padded with zeros to the width of the item count. With 12 items the ranks run
            // from "01" to "12", so as text "02" still sorts before "10". Rows sharing an item
            // name share its rank.
            if (ShowDirect == 1)
            {
                Dictionary<string, long> keys = new Dictionary<string, long>();
                var filterFrow = dataResult.AsEnumerable().OrderBy(p => Convert.ToInt64(p["frow"])).Select(dRow=>dRow["FRPTSHOWNAME"].ToString()).Distinct().ToList();
                var rptMaxLength = filterFrow.Count.ToString().Length;
                for (int i = 1; i <= filterFrow.Count; i++)
                {
                    keys.Add(filterFrow[i - 1], i);
                }
                long rptKey = 0;
                foreach (DataRow dr in dataResult.Rows)
                {
                    keys.TryGetValue(dr["FRPTSHOWNAME"].ToString(), out rptKey);
                    dr["frow"] = rptKey.ToString().PadLeft(rptMaxLength, '0');
                }
            }
            #endregion
            #region 重置merge标志
            // Takes the level columns plus p_pnn and reads them by position. In each row the first
            // blank one takes p_pnn's value and every later one becomes an empty string.
            // profitLists is the cached profitColumns list itself, so p_pnn is removed again at
            // the end so that later callers do not see it as a level column.
            var profitLists = GetProfitColumns(dataResult);
            profitLists.Add(p_pnn);

            var labelPlaced = false;
            foreach (DataRow dr in dataResult.Rows)
            {
                labelPlaced = false;
                for (int i = 0; i < profitLists.Count; i++)
                {
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(dr[i]) && !labelPlaced)
                    {
                        dr[i] = dr[p_pnn];
                        labelPlaced = true;
                        continue;
                    }

                    if (labelPlaced)
                    {
                        dr[i] = string.Empty;
                    }
                }
            }
            profitLists.Remove(p_pnn);
            #endregion
            return dataResult;
        }
        /// <summary>
        /// 动态生成临时表
        /// </summary>
        /// <param name="tempTableName"></param>
        /// <param name="dTable"></param>
        private void DynamicTempTable(string tempTableName, DataTable dTable)
        {
            // Creates the helper table for the subtotal query. It has the same columns as the
            // report temp table but no frow and no FIDENTITYID.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("create table {0} (", tempTableName);
            foreach (DataColumn c in dTable.Columns)
            {
                if (c.ColumnName.ToUpperInvariant().StartsWith("P_P"))
                {
                    strSql.Append(c.ColumnName + " NVARCHAR(80),");
                }
            }

            strSql.Append("FRPTSHOWNAME NVARCHAR(255),");
            strSql.Append("famount DECIMAL(23,10),");
            if (samePeriod)
            {
                strSql.AppendFormat("{0} DECIMAL(23,10),", curPeriodRate);
            }

            if (previousPeriod)
            {
                strSql.AppendFormat("{0} DECIMAL(23,10),", prePeriodData);
                strSql.AppendFormat("{0} DECIMAL(23,10),", prePeriodRate);
            }

            if (previousPeriodYear)
            {
                strSql.AppendFormat("{0} DECIMAL(23,10),", yearData);
                strSql.AppendFormat("{0} DECIMAL(23,10),", yearRate);
            }

            strSql.Append("ftypename NVARCHAR(255));");
            DBUtils.Execute(ctx, strSql.ToString());
        }

        /// <summary>
        /// Returns the first level column whose named centre has a parent chain as long as that of
        /// profit, which is the column at the same depth; the column name minus its "p_p" prefix is
        /// read as the centre id. Example with columns p_p3 and p_p0: centre 4 under the root has
        /// chain [0], as does 3, so p_p3 is returned. Returns an empty string when no column
        /// matches.
        /// </summary>
        private string GetSameParentProfit(long profit, DataTable dataTable, DynamicObjectCollection dyColProfit)
        {
            profitColumns = GetProfitColumns(dataTable);
            for (int i = 0; i < profitColumns.Count; i++)
            {
                var profitChain = new List<long>();
                GetParentChain(profit, dyColProfit, profitChain);

                var columnChain = new List<long>();
                GetParentChain(Convert.ToInt64(profitColumns[i].Substring(3)), dyColProfit, columnChain);
                if (profitChain.Count == columnChain.Count)
                {
                    return profitColumns[i];
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the cached profitColumns and scans dTable only when the list is empty. The scan
        /// keeps columns starting with "p_p" but not "p_pn", ignoring case, which leaves out p_pn
        /// and p_pnn. The list is returned by reference, so a caller that adds to it changes the
        /// cache.
        /// </summary>
        private List<string> GetProfitColumns(DataTable dTable)
        {
            if (profitColumns.Count == 0)
            {
                foreach (DataColumn col in dTable.Columns)
                {
                    if (col.ColumnName.StartsWith("p_p", StringComparison.InvariantCultureIgnoreCase) && !col.ColumnName.StartsWith("p_pn", StringComparison.InvariantCultureIgnoreCase))
                    {
                        profitColumns.Add(col.ColumnName);
                    }
                }
            }

            return profitColumns;
        }

        /// <summary>
        /// Builds a text key from a row: each non-blank level value, then item name, data type and
        /// p_pnn, joined by '_'. Trim removes the leading space of the first level name.
        /// </summary>
        private string GetDealColumn(DataTable dTable, DataRow dr)
        {
            var profitList = this.GetProfitColumns(dTable);
            var profits = profitList.Where(column => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(dr[column]));
            StringBuilder key = new StringBuilder();
            foreach (var p in profits)
            {
                key.Append(dr[p].ToString() + "_");
            }

            key.Append(dr["FRPTSHOWNAME"].ToString() + "_");
            key.Append(dr["FTYPENAME"].ToString() + "_");
            key.Append(dr[p_pnn].ToString());

            return key.ToString().Trim();
        }

        /// <summary>
        /// Appends the parent of profit, then that parent's parent, and so on, and stops after it
        /// appends a 0. An id not found among the entries yields 0 from FirstOrDefault and ends the
        /// chain there, so the root id 0 itself has the chain [0].
        /// </summary>
        private void GetParentChain(long profit, DynamicObjectCollection dyProfit, List<long> parentChain)
        {
            long parentId = dyProfit.Where(w => Convert.ToInt64(w["Id"]) == profit).Select(p => Convert.ToInt64(p["ParentProfitCenterId_Id"])).FirstOrDefault();
            parentChain.Add(parentId);

            if (parentId != 0)
            {
                GetParentChain(parentId, dyProfit, parentChain);
            }
        }

        /// <summary>
        /// 获取空白
        /// </summary>
        /// <param name="minBlank"></param>
        /// <param name="maxBlank"></param>
        /// <returns></returns>
        private string GetBlankColumn(int minBlank, int maxBlank)
        {
            // Returns one "''," for each number from minBlank up to but not including maxBlank:
            // (1, 2) gives one and (2, 2) gives none. These pad the subtotal SELECTs to a common
            // width.
            StringBuilder str = new StringBuilder();

            for (int i = minBlank; i < maxBlank; i++)
            {
                str.Append("'',");
            }

            return str.ToString();
        }
        #endregion
        /// <summary>
        /// 是否显示小计
        /// </summary>
        private bool showSubTotal = true;
        /// <summary>
        /// 是否显示合计
        /// </summary>
        private bool showAllTotal = true;

        /// <summary>
        /// 小计
        /// </summary>
        private string subTotal = ResManager.LoadKDString("小计", "003285000025151"/**小计**/,SubSystemType.FIN);

        /// <summary>
        /// 合计
        /// </summary>
        private string allTotal = ResManager.LoadKDString("合计", "003285000025152"/**合计**/,SubSystemType.FIN);
        /// <summary>
        /// 年
        /// </summary>
        private string year = ResManager.LoadKDString("年", "003285000018213"/**年**/, SubSystemType.FIN);
        /// <summary>
        /// Layout switch taken from DIRECTION. A value of 1 puts the profit centre levels on the
        /// column axis and keeps frow; 0 puts them on the row axis and allows total and subtotal
        /// rows.
        /// </summary>
        private int ShowDirect = 1;
        /// <summary>
        /// Cache of level column names shared by BuildProfitCenter and its helpers. It is reset in
        /// BuilderReportSqlAndTempTable, so each run rescans the generated columns.
        /// </summary>
        private List<string> profitColumns = new List<string>();
    }
}
