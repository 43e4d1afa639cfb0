/*
 * Fills the KPI value query report from T_KPI_KPICalculateValueList. BuilderReportSqlAndTempTable
 * creates the temp table and merges the open parameters (accounting system, preselected KPI) into
 * the custom filter. It then runs two INSERT ... SELECT statements built by GetKpiValue: the first
 * for KPIs ranked ascending, the second for the rest ranked descending, numbered on from the first
 * pass's row count. GetKPIIDByOrder supplies a pass's KPI IDs when the filter names none, and
 * GetReportHeaders titles the temp table's columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Log;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.App.Data;

namespace IxbeNo.FIN.CR.App.Report
{
    [Description("KPI指标查询-服务插件")]
    public class KPIValueListService : SysReportBaseService
    {
        /// <summary>
        /// 报表标题
        /// </summary>
        public override ReportHeader GetReportHeaders(IRptParams filter)
        {
            ReportHeader header = new ReportHeader();
            // Header keys match the temp table columns from GetTempTableScript; FIDENTITYID gets
            // no header.
            header.AddChild("FNAME", new LocaleValue("KPI"));
            header.AddChild("FORGNAME", new LocaleValue(ResManager.LoadKDString("组织", "003285000018210", SubSystemType.FIN)));
            header.AddChild("FKPISCHEMEID", new LocaleValue(ResManager.LoadKDString("取数参数方案", "003285000018211", SubSystemType.FIN)));
            header.AddChild("FACCTSYSTEMID", new LocaleValue(ResManager.LoadKDString("核算体系", "003285000018212", SubSystemType.FIN)));
            header.AddChild("FYEAR", new LocaleValue(ResManager.LoadKDString("年", "003285000018213", SubSystemType.FIN)));
            header.AddChild("FPERIOD", new LocaleValue(ResManager.LoadKDString("期", "003285000018214", SubSystemType.FIN)));
            header.AddChild("FVALUE", new LocaleValue(ResManager.LoadKDString("KPI值", "003285000018215", SubSystemType.FIN)));
            header.AddChild("FKPIType", new LocaleValue(ResManager.LoadKDString("取值类型", "003285000018216", SubSystemType.FIN)));

            return header;
        }

        /// <summary>
        /// 产生临时表及关联语句
        /// </summary>
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            // The table is created empty first, and both later inserts rely on its column order.
            DBUtils.Execute(Context, GetTempTableScript(tableName));

            Dictionary<string, object> param = filter.CustomParams["OpenParameter"] as Dictionary<string, object>;
            // An AcctSystemID open parameter overrides the accounting system chosen on the filter
            // form.
            if(param.ContainsKey("AcctSystemID"))
            {
                filter.FilterParameter.CustomFilter["AcctSysID_id"] = param["AcctSystemID"];
            }

            if (param.ContainsKey("KPIID"))
            {
                // 获取当前选中的KPI指标
                IViewService service = ServiceFactory.GetViewService(Context);
                // Loads only FID and FORDER of the KPI definition, since GetKpiValue later reads
                // FORDER; single quotes in the ID are doubled before it goes into the filter text.
                DynamicObject[] kpiInfos = service.Load(Context, "KDS_KPIDefinition", SelectorItemInfo.CreateItems("FID", "FORDER"), OQLFilter.CreateHeadEntityFilter(string.Format("FID='{0}'", Convert.ToString(param["KPIID"]).Replace("'", "''"))));

                if(kpiInfos.Length > 0)
                {
                    // A found KPI becomes the first row of FKPIEntity, with a row added when the
                    // collection is empty. Both the object, read for FORDER, and its ID are set,
                    // so GetKpiValue filters on it.
                    if (((DynamicObjectCollection)filter.FilterParameter.CustomFilter["FKPIEntity"]).Count == 0)
                    {
                        ((DynamicObjectCollection)filter.FilterParameter.CustomFilter["FKPIEntity"]).Add(new DynamicObject());
                    }
                    ((DynamicObjectCollection)filter.FilterParameter.CustomFilter["FKPIEntity"])[0]["FKPIID"] = kpiInfos[0];
                    ((DynamicObjectCollection)filter.FilterParameter.CustomFilter["FKPIEntity"])[0]["FKPIID_id"] = kpiInfos[0]["id"];
                }                
            }            

            string commandText = string.Empty;
            commandText += " Insert into " + tableName;
            // First pass: ascending ranking with FIDENTITYID starting at 1.
            commandText += GetKpiValue(filter, false, 0);

            DBUtils.Execute(this.Context, commandText);

            commandText = " Insert into  " + tableName;
            // Second pass: the current row count is the offset, so numbering continues; if the
            // first pass inserted 5 rows, the descending rows get 6, 7 and so on.
            commandText += GetKpiValue(filter, true, DBUtils.ExecuteScalar<int>(this.Context,"select count(*) from " + tableName, 0, new SqlParam[0]));

            DBUtils.Execute(this.Context, commandText);
        }
        /// <summary>
        /// 临时表创建脚本
        /// </summary>
        private string GetTempTableScript(string tableName)
        {
            // Columns follow the order of GetKpiValue's select list, because the inserts name no
            // columns and match by position.
            string commandText = " Create Table " + tableName + " (";
            commandText += " FIDENTITYID int, ";
            commandText += " FNAME nvarchar(160), ";
            commandText += " FORGNAME nvarchar(160), ";
            commandText += " FKPISCHEMEID Int, ";
            commandText += " FACCTSYSTEMID Int, ";
            commandText += " FYEAR int, ";
            commandText += " FPERIOD int, ";
            commandText += " FVALUE decimal(23,2),";
            commandText += " FKPIType nvarchar(50)";
            commandText += " )";

            return commandText;
        }

        /// <summary>
        /// 获取报表数据
        /// </summary>
        private string GetKpiValue(IRptParams filter, bool isDesc,int offSet)
        {
            string commandText = " select ";
            if (isDesc)
            {
                // ROW_NUMBER orders by KPI ID, then by value in this pass's direction, and adds
                // offSet, so the rows of one KPI are numbered consecutively in value order.
                commandText += "(ROW_NUMBER() over (order by a.FKPIID,a.FValue Desc))+" + offSet +" as FIDENTITYID,";
            }
            else
            {
                commandText += "(ROW_NUMBER() over (order by a.FKPIID,a.FValue Asc))+" + offSet + " as FIDENTITYID,";
            }
            // The CASE turns kpi type '0' into a blank and '1' into '%' for FKPIType, while any
            // other type gives NULL.
            commandText += " d.FNAME,org.FNAME as FORGNAME, a.FKPISchemeID,a.FAcctSystemID,a.FYEAR,a.FPERIOD,a.FValue,case kpidefin.fkpitype when '0' then ' ' when '1' then '%' END ";
            commandText += " from T_KPI_KPICalculateValueList a";
            commandText += " inner join T_KDS_KPIPARAMSCHEME b on a.fkpischemeid=b.fid ";
            commandText += " inner join T_KDS_KPIDefinition kpidefin on kpidefin.fid=a.FKPIID ";
            // Inner joins to the _L tables drop any KPI or organization without a name in the
            // user's locale.
            commandText += " inner join T_KDS_KPIDefinition_L d on d.FID=a.FKPIID and d.flocaleid=" + Context.UserLocale.LCID;
            commandText += " inner join T_ORG_ORGANIZATIONS_L org on b.FOrgID=org.FOrgID and org.flocaleid=" + Context.UserLocale.LCID;
            commandText += " where 1=1 ";

            // A value whose text is '0' means no accounting system condition, and the same rule
            // applies to year and period below.
            if (filter.FilterParameter.CustomFilter["AcctSysID_id"].ToString() != "0")
            {
                commandText += " and a.FACCTSYSTEMID=" + Convert.ToInt64(filter.FilterParameter.CustomFilter["AcctSysID_id"]).ToString();
            }

            if (filter.FilterParameter.CustomFilter["Year"].ToString() != "0")
            {
                commandText += " and a.FYEAR=" + Convert.ToInt32(filter.FilterParameter.CustomFilter["Year"]).ToString();
            }

            if (filter.FilterParameter.CustomFilter["Period"].ToString() != "0")
            {
                commandText += " and a.FPeriod=" + Convert.ToInt32(filter.FilterParameter.CustomFilter["Period"]).ToString();
            }

            // The organization condition applies only when the first row holds a non-zero ID, and
            // then it uses every row's ID.
            if (((DynamicObjectCollection)filter.FilterParameter.CustomFilter["FORGEntity"]).Count > 0
                && ((DynamicObjectCollection)filter.FilterParameter.CustomFilter["FORGEntity"]).FirstOrDefault()["FOrgID_id"].ToString() != "0")
            {
                commandText += " and b.FOrgID in (" + string.Join(",", ((DynamicObjectCollection)filter.FilterParameter.CustomFilter["FORGEntity"]).Select(o => Convert.ToInt64(o["FOrgID_id"]).ToString()).ToArray()) + ")";
            }

            // With KPIs chosen on the filter, the ascending pass keeps those whose FORDER is '1'
            // and the descending pass all others, so each chosen KPI appears in exactly one pass.
            if (((DynamicObjectCollection)filter.FilterParameter.CustomFilter["FKPIEntity"]).Count > 0
                && ((DynamicObjectCollection)filter.FilterParameter.CustomFilter["FKPIEntity"]).FirstOrDefault()["FKPIID_id"].ToString() != "0")
            {
                if (!isDesc)
                {
                    List<string> lstKPIID = ((DynamicObjectCollection)filter.FilterParameter.CustomFilter["FKPIEntity"])
                                .Where(k => ((DynamicObject)k["FKPIID"])["FORDER"].ToString() == "1")
                                .Select(k => k["FKPIID_id"].ToString()).ToList();

                    // An empty selection becomes IN (0), so the pass still produces valid SQL
                    // instead of an empty IN list.
                    commandText += " and a.FKPIID in (" + string.Join(",", lstKPIID.Count > 0 ? lstKPIID : new List<string>() { "0" }) + ")";
                }
                else
                {
                    List<string> lstKPIID = ((DynamicObjectCollection)filter.FilterParameter.CustomFilter["FKPIEntity"])
                               .Where(k => ((DynamicObject)k["FKPIID"])["FORDER"].ToString() != "1")
                               .Select(k => k["FKPIID_id"].ToString()).ToList();

                    commandText += " and a.FKPIID in (" + string.Join(",", lstKPIID.Count > 0 ? lstKPIID : new List<string>() { "0" }) + ")";
                } 
            }
            else
            {
                // With no KPI chosen, the pass takes every definition with its ranking direction.
                List<string> lstKPIID = GetKPIIDByOrder(isDesc);

                commandText += " and a.FKPIID in (" + string.Join(",", lstKPIID.Count > 0 ? lstKPIID : new List<string>() { "0" }) + ")";
            }

            return commandText;
        }

        /// <summary>
        /// 递减KPI指标取数
        /// </summary>
        /// <param name="IsDesc"></param>
        private List<string> GetKPIIDByOrder(bool IsDesc)
        {
            // FOrder '0' feeds the descending pass and '1' the ascending one; the IDs are returned
            // as strings for the IN list.
            string commandText = " select FID from T_KDS_KPIDEFINITION where FOrder";
            if(IsDesc)
            {
                commandText += "='0'";
            }
            else
            {
                commandText += "='1'";
            }

            return DBUtils.ExecuteEnumerable(this.Context, commandText, CommandType.Text, new SqlParam[0]).Select(k => k["FID"].ToString()).ToList();
        }
    }
}
