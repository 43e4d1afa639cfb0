/*
 * Serves a consolidation report that lists report item data with one pair of name and number
 * columns for each chosen dimension. GetItemDataTempTable reads the custom filter into a
 * QueryCRDItemDataParams, stores it in its own field and in the base's _queryDItemDataBaseParams,
 * and has QueryCRDItemDataService fill the source temp table. CombineDimensionColTitle and
 * InsertToBosTable both walk that dimension dictionary sorted by RptDimensionIndex, so the header
 * columns and the selected SQL columns follow one order. Every added header takes the next value
 * of the shared _currentColIndex counter, so the order of AddChild calls fixes column positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;

using Kingdee.BOS;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.Report.PlugIn;
using Kingdee.BOS.Core.Report.PlugIn.Args;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.List;
using IxbeNo.FIN.CR.App.Core.QueryItemData;
using Kingdee.BOS.App.Data;

namespace IxbeNo.FIN.CR.App.Report
{
    /// <summary>
    /// 合并报表项目明细查询服务插件(罗列"维度")
    /// </summary>
    [Description("合并报表动态罗列项目数据查询-服务插件")]
    public class CRDItemDataListService : DItemDataCommonListService
    {
        /// <summary>
        /// Null until GetItemDataTempTable assigns it; its DItemFlexInfoList decides which
        /// dimension columns exist and in what order.
        /// </summary>
        QueryCRDItemDataParams _queryCrdItemDataParams;

        protected override void AppendReportHeader(ReportHeader reportHeader)
        {
            // The base headers go first, so the four columns below take the counter values after
            // them; if the base leaves the counter at 5, scheme, scope, company number and company
            // name get 5, 6, 7 and 8.
            base.AppendReportHeader(reportHeader);

            //添加合并方案、合并范围
            reportHeader.AddChild("FScopeType", new LocaleValue(ResManager.LoadKDString("合并方案", "003285000011713", SubSystemType.FIN), LocaleId)).ColIndex = _currentColIndex++;
            reportHeader.AddChild("FScope", new LocaleValue(ResManager.LoadKDString("合并范围", "003285000011714", SubSystemType.FIN), LocaleId)).ColIndex = _currentColIndex++;

            //添加公司编码、公司名称
            reportHeader.AddChild("FCompanyNumber", new LocaleValue(ResManager.LoadKDString("公司编码", "003285000011715", SubSystemType.FIN), LocaleId)).ColIndex = _currentColIndex++;
            reportHeader.AddChild("FCompanyName", new LocaleValue(ResManager.LoadKDString("公司名称", "003285000011716", SubSystemType.FIN), LocaleId)).ColIndex = _currentColIndex++;
        }

        protected override void CombineDimensionColTitle(ReportHeader header, string idPrefix, string combineTitle)
        {
            // The parent header takes a column index before its children are numbered, so with the
            // counter at 10 and two dimensions the parent gets 10 and the children get 11 to 14.
            ListHeader ParentItem = header.AddChild();
            ParentItem.ColIndex = this._currentColIndex++;
            ParentItem.FieldName = idPrefix;
            ParentItem.Caption = new LocaleValue(combineTitle, LocaleId);

            // Sorting by RptDimensionIndex gives filter-row order whatever order the dictionary
            // yields; InsertToBosTable sorts the same way, so the selected columns line up with
            // these headers.
            var newFlexItemInfoList = _queryCrdItemDataParams.DItemFlexInfoList.OrderBy(item => item.Value.RptDimensionIndex);//按照列展开顺序进行排序.

            foreach (var itemFlexInfoKeyValue in newFlexItemInfoList)
            {
                // The dimension id is the key in F{key}Name and F{key}Number, which are the same
                // column names InsertToBosTable selects from the temp table; the caption puts the
                // dimension name into the localized name template.
                ListHeader ChildNameItem = ParentItem.AddChild(string.Format("F{0}Name", itemFlexInfoKeyValue.Key), new LocaleValue(string.Format(ResManager.LoadKDString("{0}名称", "003285000011717", SubSystemType.FIN), itemFlexInfoKeyValue.Value.RptDimensionName), LocaleId));
                ChildNameItem.ColIndex = this._currentColIndex++;

                ListHeader ChildNumberItem = ParentItem.AddChild(string.Format("F{0}Number",itemFlexInfoKeyValue.Key), new LocaleValue(string.Format(ResManager.LoadKDString("{0}编码", "003285000011718", SubSystemType.FIN), itemFlexInfoKeyValue.Value.RptDimensionName), LocaleId));
                ChildNumberItem.ColIndex = this._currentColIndex++;
            }
        }

        protected override void GetItemDataTempTable(IRptParams filter, string strFromTempTable)
        {
            base.GetItemDataTempTable(filter, strFromTempTable);

            _queryCrdItemDataParams = GetQueryItemDataParams(filter);

            // Both fields now refer to the same instance, so anything using
            // _queryDItemDataBaseParams works with the company, period and dimension settings
            // built here.
            _queryDItemDataBaseParams = _queryCrdItemDataParams;

            QueryCRDItemDataService queryItemDataService = new QueryCRDItemDataService(_queryCrdItemDataParams);
            // This depends on _queryCrdItemDataParams being set by the line above;
            // CombineDimensionColTitle and InsertToBosTable read it too.
            queryItemDataService.QueryDItemDataToTmpTable(Context, strFromTempTable, true);
        }

        private QueryCRDItemDataParams GetQueryItemDataParams(IRptParams filter)
        {
            // Missing scalar entries become 0 through Convert.ToInt64 or Convert.ToInt32 of null;
            // reference entries are read with as and are left unset when absent.
            DynamicObject customFilter = filter.FilterParameter.CustomFilter;
            DynamicObject dyItem = null;

            QueryCRDItemDataParams queryItemDataParams = new QueryCRDItemDataParams();

            queryItemDataParams.ScopeTypeId = Convert.ToInt64(customFilter["ScopeTypeId_Id"]);//合并方案Id
            queryItemDataParams.ScopeId = Convert.ToInt64(customFilter["ScopeId_Id"]);//合并范围Id
            // CompanyId is a single reference in this filter, so at most one company id is passed
            // on.
            dyItem = customFilter["CompanyId"] as DynamicObject;
            if (dyItem != null)
            {
                queryItemDataParams.CompanyId = Convert.ToInt64(dyItem["Id"]);//公司Id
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
            queryItemDataParams.ItemDataTypeId = Convert.ToInt64(customFilter["ItemDataTypeId_Id"]);//项目数据类型

            // Each FlexItemEntity row names a dimension and an optional number range; a row is
            // skipped when its dimension or that dimension's BaseDataType is missing.
            DynamicObjectCollection dycFlexItemEntity = customFilter["FlexItemEntity"] as DynamicObjectCollection;//动态列
            if (dycFlexItemEntity != null)
            {
                for (int i = 0; i < dycFlexItemEntity.Count; i++)
                {
                    DynamicObject dyFlexItemEntity = dycFlexItemEntity[i];

                    dyItem = dyFlexItemEntity["RptDemsion"] as DynamicObject;
                    if (dyItem != null)
                    {
                        DynamicObject baseDataType = dyItem["BaseDataType"] as DynamicObject;
                        if (baseDataType != null)
                        {
                            long key = Convert.ToInt64(dyItem["Id"]);
                            // Rows are merged by dimension id: the first row for a dimension
                            // creates its entry and fixes its position, and later rows only add
                            // ranges. For example, rows 0 A 100-199, 1 B, 2 A 300-399 give A index
                            // 0 with two ranges and B index 1.
                            if (!queryItemDataParams.DItemFlexInfoList.ContainsKey(key))
                            {
                                DItemFlexInfo itemFlexInfo = new DItemFlexInfo();

                                itemFlexInfo.RptDimensionId = Convert.ToInt64(dyItem["Id"]);
                                // The raw row index is kept, so after a skipped row the indexes
                                // have gaps (a dimension on row 2 after an empty row 1 gets 2);
                                // here the value is only compared when sorting.
                                itemFlexInfo.RptDimensionIndex = i;
                                itemFlexInfo.RptDimensionNumber = dyItem["Number"].ToString();
                                itemFlexInfo.RptDimensionName = dyItem["Name"].ToString();
                                itemFlexInfo.FlexTypeNumber = baseDataType["Number"].ToString();
                                itemFlexInfo.FlexTypeName = baseDataType["Name"].ToString();
                                // Blank or whitespace From and To values are stored as empty
                                // strings, not null.
                                itemFlexInfo.ItemFlexRangeList.Add(new ItemFlexRange()
                                {
                                    FlexItemNumberFrom = ObjectUtils.IsNullOrEmptyOrWhiteSpace(dyFlexItemEntity["DemsionFrom"]) ? "" : dyFlexItemEntity["DemsionFrom"].ToString(),
                                    FlexItemNumberTo = ObjectUtils.IsNullOrEmptyOrWhiteSpace(dyFlexItemEntity["DemsionTo"]) ? "" : dyFlexItemEntity["DemsionTo"].ToString()
                                });
                                queryItemDataParams.DItemFlexInfoList.Add(key, itemFlexInfo);
                            }
                            else
                            {
                                queryItemDataParams.DItemFlexInfoList[key].ItemFlexRangeList.Add(new ItemFlexRange()
                                {
                                    FlexItemNumberFrom = ObjectUtils.IsNullOrEmptyOrWhiteSpace(dyFlexItemEntity["DemsionFrom"]) ? "" : dyFlexItemEntity["DemsionFrom"].ToString(),
                                    FlexItemNumberTo = ObjectUtils.IsNullOrEmptyOrWhiteSpace(dyFlexItemEntity["DemsionTo"]) ? "" : dyFlexItemEntity["DemsionTo"].ToString()
                                });
                            }
                        }
                    }
                }
            }

            // The data kinds are fixed for this report and not read from the filter, unlike in
            // CRItemDataListService.
            List<int> rptTypeList = new List<int>() { 14, 17, 31 };
            queryItemDataParams.RptTypeList = rptTypeList;

            return queryItemDataParams;
        }

        protected override void InsertToBosTable(Context ctx, IRptParams filter, string tableName, string strFromTempTable)
        {
            StringBuilder strSql = new StringBuilder();
            // SELECT * INTO creates tableName from the derived table's columns, so the column list
            // below defines the report table's shape.
            strSql.AppendFormat(" Select  * Into {0}", tableName);
            strSql.AppendLine(" From ( ");
            strSql.AppendLine(" Select FScopeType,FScope,FCompanyNumber,FCompanyName, ");

            var newFlexItemInfoList = _queryCrdItemDataParams.DItemFlexInfoList.OrderBy(item => item.Value.RptDimensionIndex);//按照列展开顺序进行排序.
            foreach (var itemFlexInfoKeyValue in newFlexItemInfoList)
            {
                // Each dimension adds its number and name columns with a trailing comma; with no
                // dimensions nothing is added here.
                strSql.AppendFormat("     F{0}Number,F{0}Name,", itemFlexInfoKeyValue.Key);
            }

            strSql.AppendLine("     FRptItemNumber,FRptItemName, ");
            strSql.AppendLine("     FRptCycle,FYear,FPeriod,FCyCode,FCyName,FMoneyAmountDigits, ");
            strSql.AppendLine("     FDataAmountDigits,FCurrUnit,FItemDataTypeName,FMoneyAmount,FDataAmount, ");

            // The select list so far ends with a comma, so KSQL_SEQ, formatted with the ordering
            // from OrderByFilter, supplies the last column.
            strSql.AppendFormat("  {0}", string.Format(KSQL_SEQ, OrderByFilter(filter)));
            // Only rows with FItemFormulaType 1 are copied; the clause from GetFilterSql is
            // appended after that condition to narrow them further.
            strSql.AppendFormat("   From {0} Where FItemFormulaType = 1 {1} ) tableTemp ", strFromTempTable, GetFilterSql(filter));

            DBUtils.Execute(ctx, strSql.ToString());
        }
    }
}
