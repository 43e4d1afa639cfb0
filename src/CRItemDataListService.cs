/*
 * Serves the consolidation report item data list for one or more companies. GetItemDataTempTable
 * turns the custom filter into a QueryCRItemDataParams and has QueryCRItemDataService fill the
 * source temp table. InsertToBosTable then copies the rows with FItemFormulaType '0' that pass the
 * report filter into the report table, turning the numeric FRptType into a localized label. When
 * ReportManageInfo is set, the header leaves out the scheme and scope columns, and the scheme,
 * scope, cycle, year and period come from ReportManageInfo instead of the filter. Headers are
 * numbered from the shared _currentColIndex counter in the order they are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;

using Kingdee.BOS;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.Report.PlugIn;
using Kingdee.BOS.Core.Report.PlugIn.Args;
using Kingdee.BOS.Core.Resource;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.List;
using IxbeNo.FIN.CR.App.Core.QueryItemData;

namespace IxbeNo.FIN.CR.App.Report
{
    #region 预合计计算

    /// <summary>
    /// Holds one summed amount of a comparison period, keyed by profit centre id, report item id and
    /// item data type name.
    /// </summary>
    public class PreSumCal
    {
        //利润中心ID
        public int Profit;

        //项目ID
        public int Item;

        //项目数据类型
        public string ItemType;

        //数据值
        public decimal Amount;
    }

    #endregion

    /// <summary>
    /// 合并报表项目数据明细查询服务插件
    /// </summary>
    [Description("合并报表项目数据查询-服务插件")]
    public class CRItemDataListService : ItemDataCommonListService
    {
        /// <summary>
        /// Set by GetItemDataTempTable; null before then.
        /// </summary>
        QueryCRItemDataParams _queryCrItemDataParams;

        protected override void AppendReportHeader(ReportHeader reportHeader)
        {
            // These columns are numbered after the base ones; without ReportManageInfo five are
            // added and with it three, so the company and data kind columns sit two positions
            // further left.
            base.AppendReportHeader(reportHeader);

            //添加合并方案、合并范围
            if (ReportManageInfo == null)
            {
                reportHeader.AddChild("FScopeType", new LocaleValue(ResManager.LoadKDString("合并方案", "003285000011713", SubSystemType.FIN), LocaleId)).ColIndex = _currentColIndex++;
                reportHeader.AddChild("FScope", new LocaleValue(ResManager.LoadKDString("合并范围", "003285000011714", SubSystemType.FIN), LocaleId)).ColIndex = _currentColIndex++;
            }

            //添加公司编码、公司名称
            reportHeader.AddChild("FCompanyNumber", new LocaleValue(ResManager.LoadKDString("公司编码", "003285000011715", SubSystemType.FIN), LocaleId)).ColIndex = _currentColIndex++;
            reportHeader.AddChild("FCompanyName", new LocaleValue(ResManager.LoadKDString("公司名称", "003285000011716", SubSystemType.FIN), LocaleId)).ColIndex = _currentColIndex++;

            //数据种类名称（合并数、个别数）
            reportHeader.AddChild("FRptType", new LocaleValue(ResManager.LoadKDString("数据种类", "003285000015307", SubSystemType.FIN))).ColIndex = _currentColIndex++;
        }

        protected override void GetItemDataTempTable(IRptParams filter, string strFromTempTable)
        {
            base.GetItemDataTempTable(filter, strFromTempTable);

            _queryCrItemDataParams = GetQueryItemDataParams(filter);

            QueryCRItemDataService queryItemDataService = new QueryCRItemDataService(_queryCrItemDataParams);
            queryItemDataService.QueryItemDataToTmpTable(Context, strFromTempTable);

        }

        /// <summary>
        /// Virtual, so a subclass can replace the mapping from filter to parameters;
        /// GetItemDataTempTable calls it through the override.
        /// </summary>
        protected virtual QueryCRItemDataParams GetQueryItemDataParams(IRptParams filter)
        {
            DynamicObject customFilter = filter.FilterParameter.CustomFilter;
            DynamicObject dyItem = null;

            QueryCRItemDataParams queryItemDataParams = new QueryCRItemDataParams();

            queryItemDataParams.ScopeTypeId = Convert.ToInt64(customFilter["ScopeTypeId_Id"]);//合并方案Id
            queryItemDataParams.ScopeId = Convert.ToInt64(customFilter["ScopeId_Id"]);//合并范围Id
           
            // CompanyId is a multi-select collection here; each row's CompanyId_Id becomes one id,
            // and an empty or missing selection leaves CompanyId unset.
            DynamicObjectCollection dycCompanyId = customFilter["CompanyId"] as DynamicObjectCollection;
            if (dycCompanyId != null&&dycCompanyId.Count>0)
            {
                List<long> companyIdlist = new List<long>();
                foreach (DynamicObject item in dycCompanyId)
                {
                    long companyId = Convert.ToInt64(item["CompanyId_Id"]);
                    companyIdlist.Add(companyId);
                }
                queryItemDataParams.CompanyId = companyIdlist;//公司Id
            }
            
            queryItemDataParams.CycleId = Convert.ToInt32(customFilter["RptCycleId"]);//会计期间Id
            queryItemDataParams.StartYear = Convert.ToInt32(customFilter["YearFrom"]);//开始年
            queryItemDataParams.EndYear = Convert.ToInt32(customFilter["YearTo"]);//结束年
            queryItemDataParams.StartPeriod = Convert.ToInt32(customFilter["PeriodFrom"]);//开始期间
            queryItemDataParams.EndPeriod = Convert.ToInt32(customFilter["PeriodTo"]);//结束期间
            queryItemDataParams.CurrencyId = Convert.ToInt64(customFilter["CurrencyId_Id"]);//币别Id
            queryItemDataParams.CurrUnitId = Convert.ToInt64(customFilter["CurrUnitId_Id"]);//币别单位Id
            dyItem = customFilter["RptItemFromId"] as DynamicObject;
            if (dyItem != null)
            {
                queryItemDataParams.StartRptItemNumber = dyItem["Number"].ToString();//报表项目开始项目编码
            }
            dyItem = customFilter["RptItemToId"] as DynamicObject;
            if (dyItem != null)
            {
                queryItemDataParams.EndRptItemNumber = dyItem["Number"].ToString();//报表项目结束项目编码
            }
            // The entry is cast directly to a collection and Cast<long> unboxes each
            // ItemDataTypeIds_Id, so the entry must exist and every id must be a boxed long.
            queryItemDataParams.ItemDataTypeIds = ((DynamicObjectCollection)customFilter["ItemDataTypeIds"]).Select(p => p["ItemDataTypeIds_Id"]).Cast<long>().ToList();//项目数据类型Id
            int rptType = Convert.ToInt32(customFilter["RptType"]);//数据种类

            // A positive RptType limits the query to that one data kind, so RptType 17 gives [17];
            // a value of 0, which is also what a missing value becomes through Convert.ToInt32,
            // asks for 14, 15 and 17 together.
            if (rptType > 0)
            {
                queryItemDataParams.RptTypeList = new List<int>() { rptType };
            }
            else
            {
                queryItemDataParams.RptTypeList = new List<int>() { 14, 15, 17 };
            }
            // 器报表列表查询的时候要隐藏【合并方案】和【合并范围】，直接赋值
            if (ReportManageInfo != null)
            {
                // These values replace what was read from the filter and collapse the year and
                // period ranges to one point: current year Y and period P give StartYear = EndYear
                // = Y and StartPeriod = EndPeriod = P.
                queryItemDataParams.ScopeTypeId = ReportManageInfo.ScopeTypeID;
                queryItemDataParams.ScopeId = ReportManageInfo.ScopeID;
                queryItemDataParams.CycleId = ReportManageInfo.ReportCycle;
                queryItemDataParams.StartYear = ReportManageInfo.CurrentYear;
                queryItemDataParams.EndYear = ReportManageInfo.CurrentYear;
                queryItemDataParams.StartPeriod = ReportManageInfo.CurrentPeriod;
                queryItemDataParams.EndPeriod = ReportManageInfo.CurrentPeriod;
            }

            return queryItemDataParams;
        }

        protected override void InsertToBosTable(Context ctx, IRptParams filter, string tableName, string strItemDataTempTable)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(" Select  * Into {0}", tableName);
            strSql.AppendLine(" From ( ");
            // The CASE maps 15 and 16 to 合并数, 14 to 汇总数 and 17 to 个别数, and any other value yields
            // NULL; the whole SELECT line is a localizable resource string, so the labels follow
            // the resource text.
            strSql.AppendLine(ResManager.LoadKDString(" Select FScopeType,FScope,FCompanyNumber,FCompanyName,(Case FRptType When 15 Then '合并数' When 16 Then '合并数' When 14 Then '汇总数' When 17 Then '个别数' END) as FRptType, ", "003285000015648", SubSystemType.FIN));
            strSql.AppendLine("     FRptItemNumber,FRptItemName, ");
            strSql.AppendLine("     FRptCycle,FYear,FPeriod,FCyCode,FCyName,FMoneyAmountDigits, ");
            strSql.AppendLine("     FDataAmountDigits,FCurrUnit,FItemDataTypeName,FMoneyAmount,FDataAmount, ");

            // The select list ends with a comma, so KSQL_SEQ, filled with the ordering from
            // OrderByFilter, supplies the last column.
            strSql.AppendFormat("  {0}", string.Format(KSQL_SEQ, OrderByFilter(filter)));
            // Only rows whose FItemFormulaType equals '0' are copied, narrowed further by the
            // clause from GetFilterSql; SELECT * INTO creates tableName with the derived table's
            // columns.
            strSql.AppendFormat("   From {0} Where FItemFormulaType = '0' {1} ) tableTemp ", strItemDataTempTable, GetFilterSql(filter));

            DBUtils.Execute(ctx, strSql.ToString());
        }
    }
}
