/*
 * Builds a report of item data without dimension columns. GetItemDataTempTable turns the filter
 * form's custom filter into query parameters, stores them in a private field and has the item
 * query service fill a temporary table. InsertToBosTable then copies rows from the item-data temp
 * table into the report table with one SELECT ... INTO, reading the stored parameters, so
 * GetItemDataTempTable must run first. Header columns take positions from the inherited
 * _currentColIndex counter in the order they are added. The profit-center subclass adds two
 * headers, narrows the parameters to profit centers and sets IsProfitQuery so the insert also
 * selects those columns.
 */
using System;
using System.Collections.Generic;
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
    /// 项目数据查询插件
    /// </summary>
    [Description("项目数据查询-服务插件")]
    [Kingdee.BOS.Util.HotUpdate]
    public class KDSItemDataListService : ItemDataCommonListService
    {
        /// <summary>
        /// Set on each run by GetItemDataTempTable. InsertToBosTable reads IsProfitQuery from it,
        /// so it is null until that method has run.
        /// </summary>
        private QueryKDSItemDataParams _queryItemDataParams;

        /// <summary>
        /// 添加表头
        /// </summary>
        /// <param name="reportHeader"></param>
        protected override void AppendReportHeader(ReportHeader reportHeader)
        {
            // The base columns come first, and these four take the next positions from the shared
            // counter. The AMB subclass appends its profit-center columns after them.
            base.AppendReportHeader(reportHeader);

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


        protected override void GetItemDataTempTable(IRptParams filter, string strFromTempTable)
        {
            base.GetItemDataTempTable(filter, strFromTempTable);

            // The parameters are rebuilt from the filter on every run. Then the item query service
            // writes the matching data into strFromTempTable.
            this._queryItemDataParams = this.GetQueryItemDataParams(filter);
            QueryKDSItemDataService qItemDataService = new QueryKDSItemDataService(this._queryItemDataParams);
            
            qItemDataService.QueryItemDataToTmpTable(this.Context, strFromTempTable, "", "");
        }

        /// <summary>
        /// 获取项目数据的查询条件
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        protected virtual QueryKDSItemDataParams GetQueryItemDataParams(IRptParams filter)
        {
            // Reads the same custom-filter fields as the dynamic report's version, without the
            // dimension entry. Convert turns a null Id or number into 0.
            QueryKDSItemDataParams queryParams = new QueryKDSItemDataParams();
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
            objTmp = customFilter["RptItemFromId"] as DynamicObject;
            if (objTmp != null)
                queryParams.StartRptItemNumber = objTmp["Number"].ToString();
            objTmp = customFilter["RptItemToId"] as DynamicObject;
            if (objTmp != null)
                queryParams.EndRptItemNumber = objTmp["Number"].ToString();
            queryParams.ItemDataTypeId = Convert.ToInt64(customFilter["ItemDataTypeId_Id"]);

            //增加查询多数据类型项目
            queryParams.ItemDataTypeIds = new List<long>();
            // The multi-type list holds only the single selected data type; for example, type 5
            // gives [5].
            queryParams.ItemDataTypeIds.Add(queryParams.ItemDataTypeId);
            // Limited to the REPORT_RPT report type. The profit-center subclass replaces this
            // list.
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
            // Creates tableName from the temp table's rows with FItemFormulaType '0' that also
            // pass the base's filter SQL. The select is wrapped in a derived table named
            // tableTemp.
            StringBuilder strSql = new StringBuilder();

            strSql.AppendFormat(@" Select  * Into {0}", tableName);
            strSql.AppendLine(" From ( ");

            strSql.AppendLine(@" Select FAcctSystemNumber,FAcctSystemName,FOrgNumber,FOrgName, ");

            // Profit-center columns appear only when the AMB subclass has set IsProfitQuery,
            // matching its two extra headers.
            if (this._queryItemDataParams.IsProfitQuery)
            {
                strSql.AppendLine(@"     FProfitCenterNumber,FProfitCenterName , ");
            }

            strSql.AppendLine(@"     FRptItemNumber,FRptItemName, ");
            strSql.AppendLine(@"     FRptCycle,FYear,FPeriod,FCyCode,FCyName,FMoneyAmountDigits, ");
            strSql.AppendLine(@"     FDataAmountDigits,FCurrUnit,FItemDataTypeName,FMoneyAmount,FDataAmount, ");

            // The base's KSQL_SEQ template, filled with OrderByFilter's sort order, closes the
            // select list after the trailing comma above.
            strSql.AppendFormat(@"  {0}", string.Format(KSQL_SEQ, OrderByFilter(filter)));
            strSql.AppendFormat(@"   From {0} Where FItemFormulaType = '0'  ", strItemDataTempTable);
            strSql.AppendFormat(@" {0} ) tableTemp  ", this.GetFilterSql(filter));

            DBUtils.Execute(ctx, strSql.ToString());
        }
    }

    /// <summary>
    /// 利润分析项目数据查询插件
    /// </summary>
    [Description("利润分析项目数据查询-服务插件")]
    public class AMBItemDataListService : KDSItemDataListService
    {
        /// <summary>
        /// 添加表头
        /// </summary>
        /// <param name="reportHeader"></param>
        protected override void AppendReportHeader(ReportHeader reportHeader)
        {
            // Adds the profit-center columns after the accounting-system and org columns, where
            // InsertToBosTable selects them.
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
        protected override QueryKDSItemDataParams GetQueryItemDataParams(IRptParams filter)
        {
            // Starts from the base parameters and narrows them to profit centers. With no profit
            // center chosen, it uses the Ids CRAppCoreCommonFunction returns for the accounting
            // system and org; otherwise it uses the one chosen ProfitCenterId_Id.
            QueryKDSItemDataParams queryParams = base.GetQueryItemDataParams(filter);
            DynamicObject customFilter = filter.FilterParameter.CustomFilter;
            DynamicObject objTmp = customFilter["ProfitCenterId"] as DynamicObject;
            if (objTmp == null)
                queryParams.ProfitCenterIds = CRAppCoreCommonFunction.GetProfitCenterIdsByAcctSysAndOrg(this.Context, queryParams.AcctSystemId, queryParams.OrgId);
            else queryParams.ProfitCenterIds = new List<long> { Convert.ToInt64(customFilter["ProfitCenterId_Id"]) };
            // IsProfitQuery makes InsertToBosTable add the profit-center columns. The report type
            // switches to RPT_PROFITABILITY.
            queryParams.IsProfitQuery = true;
            queryParams.RptTypeList = new List<int> { (int)ReportTypeEnum.RPT_PROFITABILITY };

            return queryParams;
        }

    }
}
