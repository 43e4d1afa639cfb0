/*
 * Builds a report that lists dynamic item data with one pair of columns per report dimension.
 * GetItemDataTempTable turns the filter form's custom filter into query parameters, keeps them in
 * a field and has the dynamic query service fill a temporary table. InsertToBosTable then copies
 * the selected columns from the item-data temp table into the report table. The header methods and
 * the insert read the same parameters, so dimension columns get the same names in both:
 * F{dimension Id}Name and F{dimension Id}Number. Each column added here takes its position from
 * the inherited _currentColIndex counter, so the order of the calls decides the on-screen order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.ComponentModel;
using Kingdee.BOS.Core.Utils;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Util;
using Kingdee.BOS;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Permission.Model;
using Kingdee.BOS.Core.Caching;
using IxbeNo.FIN.Core;
using IxbeNo.FIN.CR.App.Core;
using IxbeNo.FIN.CR.Common.BusinessEntity.ReportEntity;
using IxbeNo.FIN.CR.Common.BusinessEntity.BaseData;
using IxbeNo.FIN.CR.App.Core.KDSFormula;
using Kingdee.BOS.JSONConvertUtil;
using Kingdee.BOS.KDSReportCommon;
using Kingdee.BOS.KDSReportEntity;
using Kingdee.BOS.Core;
using IxbeNo.FIN.CR.App.Core.QueryItemData;

namespace IxbeNo.FIN.CR.App.Report
{
    /// <summary>
    /// 动态项目数据查询插件
    /// </summary>
    [Description("报表动态项目数据查询-服务插件")]
    public class KDSDItemDataListService : DItemDataCommonListService
    {
        public KDSDItemDataListService() { }

        /// <summary>
        /// Parameters of the current run. GetItemDataTempTable sets them, and the same object is
        /// also handed to the base as _queryDItemDataBaseParams.
        /// </summary>
        protected QueryKDSDItemDataParams _queryKdsDItemDataParams;

        /// <summary>
        /// 添加表头
        /// </summary>
        /// <param name="reportHeader"></param>
        protected override void AppendReportHeader(ReportHeader reportHeader)
        {
            // The base columns come first, so these four take the next positions from the shared
            // counter. The AMB subclass calls this method and then appends its profit-center
            // columns after them.
            base.AppendReportHeader(reportHeader);
            // colIndex 为 int 型;递增
            // 核算体系编码
            reportHeader.AddChild("FAcctSystemNumber", new LocaleValue(
                ResManager.LoadKDString("核算体系编码", "003285000011731", SubSystemType.HR), this.LocaleId)).ColIndex = this._currentColIndex++;

            // 核算体系名称      
            reportHeader.AddChild("FAcctSystemName", new LocaleValue(
                ResManager.LoadKDString("核算体系名称", "003285000011732", SubSystemType.HR), this.LocaleId)).ColIndex = this._currentColIndex++;

            // 核算组织编码
            reportHeader.AddChild("FOrgNumber", new LocaleValue(
                ResManager.LoadKDString("核算组织编码", "003285000011733", SubSystemType.HR), this.LocaleId)).ColIndex = this._currentColIndex++;

            // 核算组织名称              
            reportHeader.AddChild("FOrgName", new LocaleValue(
                ResManager.LoadKDString("核算组织名称", "003285000011734", SubSystemType.HR), this.LocaleId)).ColIndex = this._currentColIndex++;
        }

        /// <summary>
        /// 合并维度列标题
        /// </summary>
        /// <param name="header"></param>
        /// <param name="idPrefix"></param>
        /// <param name="combineTitle"></param>
        protected override void CombineDimensionColTitle(ReportHeader header, string idPrefix, string combineTitle)
        {
            // One parent header carrying the combined title groups the dimension columns. It takes
            // a position from the counter before its children do.
            ListHeader dimensionHeader = header.AddChild();
            dimensionHeader.ColIndex = this._currentColIndex++;
            dimensionHeader.FieldName = idPrefix;
            dimensionHeader.Caption = new LocaleValue(combineTitle, this.LocaleId);
            // Sorting by RptDimensionIndex puts the dimensions in the order their rows appear in
            // the filter entry, not in dictionary order. For example, entry rows for dimension 9
            // and then dimension 7 put the columns for 9 first.
            var flexInfoList = this._queryKdsDItemDataParams.DItemFlexInfoList.OrderBy(item => item.Value.RptDimensionIndex);
            foreach (var item in flexInfoList)
            {
                // The key is the report dimension Id, so dimension 7 yields F7Name here and
                // F7Number below, the names InsertToBosTable selects. The caption is a localized
                // format filled with the dimension's name.
                ListHeader itemHeader = dimensionHeader.AddChild(string.Format("F{0}Name", item.Key),
                    new LocaleValue(string.Format(ResManager.LoadKDString("{0}名称", "003285000011717", SubSystemType.HR), item.Value.RptDimensionName), this.LocaleId));
                itemHeader.ColIndex = this._currentColIndex++;

                ListHeader numberHeader = dimensionHeader.AddChild( string.Format("F{0}Number", item.Key),
                    new LocaleValue(string.Format(ResManager.LoadKDString("{0}编码", "003285000011718", SubSystemType.HR), item.Value.RptDimensionName), this.LocaleId));
                numberHeader.ColIndex = this._currentColIndex++;
            }
        }

        protected override void GetItemDataTempTable(IRptParams filter, string strFromTempTable)
        {
            // The base runs first. Then the dynamic query service writes the item data matching
            // the new parameters into strFromTempTable.
            base.GetItemDataTempTable(filter, strFromTempTable);

            // The query parameters are rebuilt from the filter on every run and kept in a field,
            // because CombineDimensionColTitle and InsertToBosTable read them later; those methods
            // would fail on null if called before this one.
            this._queryKdsDItemDataParams = this.GetQueryItemDataParams(filter);
            // The base receives the same dimension-aware object, so base logic works from the same
            // parameters as this class.
            this._queryDItemDataBaseParams = this._queryKdsDItemDataParams;
            QueryKDSDItemDataService qDItemDataService = new QueryKDSDItemDataService(this._queryKdsDItemDataParams);
            qDItemDataService.QueryDItemDataToTmpTable(this.Context, strFromTempTable, false, "", "");
        }

        /// <summary>
        /// 获取项目数据的查询条件
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        protected virtual QueryKDSDItemDataParams GetQueryItemDataParams(IRptParams filter)
        {
            // Reads the custom filter of the filter form. Convert turns a null Id or number into 0
            // rather than failing.
            QueryKDSDItemDataParams queryParams = new QueryKDSDItemDataParams();
            DynamicObject customFilter = filter.FilterParameter.CustomFilter;

            //非自定义过滤条件
            DynamicObject objTmp = null;

            queryParams.AcctSystemId = Convert.ToInt64(customFilter["AcctSystemId_Id"]);
            queryParams.OrgId = Convert.ToInt64(customFilter["OrgId_Id"]);
            queryParams.AcctPolicyId = Convert.ToInt64(customFilter["AcctPolicyId_Id"]);
            queryParams.IsProfitQuery = false;
            queryParams.CycleId = Convert.ToInt32(customFilter["RptCycleId"]);

            queryParams.StartYear = Convert.ToInt32(customFilter["YearFrom"]);
            queryParams.EndYear = Convert.ToInt32(customFilter["YearTo"]);
            queryParams.StartPeriod = Convert.ToInt32(customFilter["PeriodFrom"]);
            queryParams.EndPeriod = Convert.ToInt32(customFilter["PeriodTo"]);
            queryParams.CurrencyId = Convert.ToInt64(customFilter["CurrencyId_Id"]);
            queryParams.CurrUnitId = Convert.ToInt64(customFilter["CurrUnitId_Id"]);
            // The start and end report items are objects; only their numbers enter the parameters.
            // Each bound stays unset when no item is chosen.
            objTmp = customFilter["RptItemFromId"] as DynamicObject;
            if (objTmp != null)
                queryParams.StartRptItemNumber = objTmp["Number"].ToString();
            objTmp = customFilter["RptItemToId"] as DynamicObject;
            if (objTmp != null)
                queryParams.EndRptItemNumber = objTmp["Number"].ToString();
            queryParams.ItemDataTypeId = Convert.ToInt64(customFilter["ItemDataTypeId_Id"]);
            // Each row of the dimension entry names a report dimension and a from/to range. A row
            // is skipped if it has no dimension or the dimension has no base data type.
            DynamicObjectCollection doc = customFilter["FlexItemEntity"] as DynamicObjectCollection;
            if (doc != null)
            {
                for (int i = 0; i < doc.Count; i++)
                {
                    DynamicObject item = doc[i];
                    objTmp = item["RptDemsion"] as DynamicObject;
                    if (objTmp != null)
                    {
                        DynamicObject objFlexType = objTmp["BaseDataType"] as DynamicObject;
                        if (objFlexType != null)
                        {
                            //key 为报表核算维度Id
                            long dimensionId = Convert.ToInt64(objTmp["Id"]);
                            // Rows for the same dimension are merged: the first sets the
                            // dimension's details and index, and later ones only add a range. For
                            // example, rows 0 (dim 7, A–C), 1 (dim 9) and 2 (dim 7, X–Z) give dim
                            // 7 index 0 with two ranges and dim 9 index 1.
                            if (!queryParams.DItemFlexInfoList.ContainsKey(dimensionId))
                            {
                                DItemFlexInfo dimensionFlexInfo = new DItemFlexInfo();
                                dimensionFlexInfo.RptDimensionId = Convert.ToInt64(objTmp["Id"]);
                                // The index is the row position in the entry and counts skipped
                                // rows, so indexes can have gaps. The column order here depends
                                // only on their relative order.
                                dimensionFlexInfo.RptDimensionIndex = i;
                                dimensionFlexInfo.RptDimensionNumber = objTmp["Number"].ToString();
                                dimensionFlexInfo.RptDimensionName = objTmp["Name"].ToString();
                                dimensionFlexInfo.FlexTypeNumber = objFlexType["Number"].ToString();
                                dimensionFlexInfo.FlexTypeName = objFlexType["Name"].ToString();
                                // A blank from or to value is stored as an empty string.
                                dimensionFlexInfo.ItemFlexRangeList.Add(
                                    new ItemFlexRange
                                    {
                                        FlexItemNumberFrom = ObjectUtils.IsNullOrEmptyOrWhiteSpace(item["DemsionFrom"]) ? "" : item["DemsionFrom"].ToString(),
                                        FlexItemNumberTo = ObjectUtils.IsNullOrEmptyOrWhiteSpace(item["DemsionTo"]) ? "" : item["DemsionTo"].ToString()
                                    }
                                );
                                queryParams.DItemFlexInfoList.Add(dimensionId, dimensionFlexInfo);
                            }
                            else
                            {
                                queryParams.DItemFlexInfoList[dimensionId].ItemFlexRangeList.Add(
                                    new ItemFlexRange
                                    {
                                        FlexItemNumberFrom = ObjectUtils.IsNullOrEmptyOrWhiteSpace(item["DemsionFrom"]) ? "" : item["DemsionFrom"].ToString(),
                                        FlexItemNumberTo = ObjectUtils.IsNullOrEmptyOrWhiteSpace(item["DemsionTo"]) ? "" : item["DemsionTo"].ToString()
                                    }
                                );
                            }
                        }
                    }
                }
            }
            // Dynamic item data is limited to the REPORT_RPT report type. The profit-center
            // subclass replaces this list.
            queryParams.RptTypeList = new List<int> { (int)ReportTypeEnum.REPORT_RPT };
            return queryParams;
        }

        /// <summary>
        /// 插入数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="filter"></param>
        /// <param name="tableName"></param>
        /// <param name="strItemDataTempTable"></param>
        protected override void InsertToBosTable(Context ctx, IRptParams filter, string tableName, string strItemDataTempTable)
        {
            // Builds one SELECT ... INTO statement that creates tableName from the temp table. It
            // keeps only rows with FItemFormulaType 1 that also pass the base's filter SQL,
            // wrapped in a derived table named tableTemp.
            StringBuilder strSql = new StringBuilder();

            strSql.AppendFormat(@" Select  * Into {0}", tableName);
            strSql.AppendLine(" From ( ");

            strSql.AppendLine(@" Select FAcctSystemNumber,FAcctSystemName,FOrgNumber,FOrgName, ");

            // Profit-center columns are selected only when the AMB subclass has set IsProfitQuery,
            // matching the two headers it adds.
            if (this._queryKdsDItemDataParams.IsProfitQuery)
            {
                strSql.AppendLine(@"     FProfitCenterNumber,FProfitCenterName , ");
            }

            // Same ordering as CombineDimensionColTitle, so the data columns appear in the same
            // order as their headers.
            var flexInfoList = this._queryKdsDItemDataParams.DItemFlexInfoList.OrderBy(item => item.Value.RptDimensionIndex);
            foreach (var item in flexInfoList)
            {
                // Each dimension adds F{Id}Number,F{Id}Name; for example, dimension 7 adds
                // F7Number,F7Name. The trailing comma leads into the fixed columns below.
                strSql.AppendFormat(@"     F{0}Number,F{0}Name,", item.Key);
            }

            strSql.AppendLine(@"     FRptItemNumber,FRptItemName, ");
            strSql.AppendLine(@"     FRptCycle,FYear,FPeriod,FCyCode,FCyName,FMoneyAmountDigits, ");
            strSql.AppendLine(@"     FDataAmountDigits,FCurrUnit,FItemDataTypeName,FMoneyAmount,FDataAmount, ");

            // The base's KSQL_SEQ template, filled with the sort order from OrderByFilter, ends
            // the select list after the comma on the line above.
            strSql.AppendFormat(@"  {0}", string.Format(KSQL_SEQ, OrderByFilter(filter)));
            strSql.AppendFormat(@"   From {0} Where FItemFormulaType = 1 {1} ) tableTemp ", strItemDataTempTable, this.GetFilterSql(filter));

            DBUtils.Execute(ctx, strSql.ToString());
        }

    }

    /// <summary>
    /// 阿米巴动态项目数据查询插件
    /// </summary>
    [Description("阿米巴报表动态项目数据查询-服务插件")]
    public class AMBDItemDataListService : KDSDItemDataListService
    {
        /// <summary>
        /// 添加表头
        /// </summary>
        /// <param name="reportHeader"></param>
        protected override void AppendReportHeader(ReportHeader reportHeader)
        {
            // Adds the profit-center columns after the accounting-system and org columns, the same
            // place InsertToBosTable selects them.
            base.AppendReportHeader(reportHeader);

            // 利润中心编码
            reportHeader.AddChild("FProfitCenterNumber", new LocaleValue(
                ResManager.LoadKDString("利润中心编码", "003285000011711", SubSystemType.HR), this.LocaleId)).ColIndex = this._currentColIndex++;

            // 利润中心名称
            reportHeader.AddChild("FProfitCenterName", new LocaleValue(
                ResManager.LoadKDString("利润中心名称", "003285000011712", SubSystemType.HR), this.LocaleId)).ColIndex = this._currentColIndex++;

        }

        /// <summary>
        /// 获取项目数据的查询条件
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        protected override QueryKDSDItemDataParams GetQueryItemDataParams(IRptParams filter)
        {
            // Starts from the base parameters and narrows them to profit centers. With no profit
            // center chosen, it takes the Ids CRAppCoreCommonFunction returns for the accounting
            // system and org; otherwise it uses a one-item list of the chosen ProfitCenterId_Id.
            QueryKDSDItemDataParams queryParams = base.GetQueryItemDataParams(filter);
            DynamicObject customFilter = filter.FilterParameter.CustomFilter;
            DynamicObject objTmp = customFilter["ProfitCenterId"] as DynamicObject;
            if (objTmp == null)
                queryParams.ProfitCenterIds = CRAppCoreCommonFunction.GetProfitCenterIdsByAcctSysAndOrg(this.Context, queryParams.AcctSystemId, queryParams.OrgId);
            else queryParams.ProfitCenterIds = new List<long> { Convert.ToInt64(customFilter["ProfitCenterId_Id"]) };
            // Setting IsProfitQuery makes InsertToBosTable add the profit-center columns. The
            // report type switches to RPT_PROFITABILITY.
            queryParams.IsProfitQuery = true;
            queryParams.RptTypeList = new List<int> { (int)ReportTypeEnum.RPT_PROFITABILITY };

            return queryParams;
        }

    }
}
