/*
 * Builds the internal elimination report's temporary table in one SELECT ... INTO statement.
 * BuilderReportSqlAndTempTable first stores the open parameters in the shared fields _reportInfo,
 * _eliminationTypeId and _transTypeId. It then asks GetCreateTmpTableSql for the statement, which
 * wraps the query from CreateReportSourceSql. That query fills _fromSQL's placeholders from those
 * fields and lets CreateWhereSql append AND clauses. Filter temp tables created while the WHERE
 * text is built go into a shared list and are dropped after the main statement has run, and
 * Initialize ties the precision of FITEMVALUE to each row's FAMOUNTDIGITS.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using IxbeNo.FIN.App.Core;
using IxbeNo.FIN.CR.App.Core;
using IxbeNo.FIN.CR.Common.BusinessEntity;
using IxbeNo.FIN.Core;

namespace IxbeNo.FIN.CR.App.Report
{
    /// <summary>
    /// 内部抵消表
    /// </summary>
    [Description("内部抵消服务器插件"), HotUpdate]
    public class InnerBizService : SysReportBaseService
    {
        /// <summary>
        /// Report type code placed in the FRPTTYPE={0} condition of _fromSQL, so only dynamic
        /// reports of this type are read.
        /// </summary>
        const int ELIMINATION_RPTTYPE = 31;
        //过程内容
        string _selectInto = @"SELECT 
                                    FID,
                                    FYEAR,
                                    FPERIOD,
                                    FCYCLEID,
                                    FCURRENCYID,
                                    FAMOUNTDIGITS,
                                    FCurrencyNumber,
                                    FCURRENCYNAME,
                                    FCURRENCYUNITID,
                                    FCURRENCYUNITNAME,
                                    FCOMPANYID,
                                    FCOMPANYNUMBER,
                                    FCOMPANYNAME,
                                    FSCOPETYPEID,
                                    FSCOPEID,
                                    FDIMENSIONID,
                                    FRELATECOMPANYID,
                                    FRELATECOMPANYNUMBER,
                                    FRELATECOMPANYNAME,
                                    FITEMID,
                                    FITEMNUMBER,
                                    FITEMNAME,
                                    FITEMVALUE,
                                    FITEMDATATYPEID,
                                    FITEMDATATYPENUMBER,
                                    FITEMDATATYPENAME";

        /// <summary>
        /// Inner column list: raw values from the report header (T1), the related-company dimension
        /// rows (T3) and the item values (T4), plus numbers and localized names from the base-data
        /// joins. FAMOUNTDIGITS comes from the currency and drives the rounding set up in
        /// Initialize.
        /// </summary>
        string _selectSQL = @"SELECT 
                                    T1.FID,
                                    T1.FYEAR,
                                    T1.FPERIOD,
                                    T1.FCYCLEID,
                                    T1.FCURRENCYID,
                                    TB1.FAMOUNTDIGITS,
                                    TB1.FNumber as FCurrencyNumber,
                                    TBL1.FNAME as FCURRENCYNAME,
                                    T1.FCURRENCYUNITID,
                                    TBL6.FNAME as FCURRENCYUNITNAME,
                                    T1.FCOMPANYID,
                                    TB4.FNumber as FCOMPANYNUMBER,
                                    TBL4.FNAME as FCOMPANYNAME,
                                    T1.FSCOPETYPEID,
                                    T1.FSCOPEID,
                                    T3.FDIMENSIONID,
                                    T3.FBASEID as FRELATECOMPANYID,
                                    TB5.FNUMBER as FRELATECOMPANYNUMBER,
                                    T3.FNAME as FRELATECOMPANYNAME,
                                    T4.FITEMID,
                                    TB3.FNUMBER as FITEMNUMBER,
                                    TBL3.FITEMNAME,
                                    T4.FITEMVALUE,
                                    T4.FITEMDATATYPEID,
                                    TB2.FNumber as FITEMDATATYPENUMBER,
                                    TBL2.FNAME as FITEMDATATYPENAME";

        /// <summary>
        /// Composite format string filled in CreateReportSourceSql: {0} report type, {1}
        /// elimination type, {2} scope type, {3} trans type, {4} year, {5} period, {6} cycle, {7}
        /// user locale ID. Inner joins keep only reports whose info row has status 'C', dimension 1
        /// or 2 rows and non-zero item values, and the related company must exist as an
        /// organization. The _L tables are left joined, so a missing translation gives a null name
        /// instead of dropping the row. The text ends inside WHERE so callers can keep appending '
        /// AND ...'.
        /// </summary>
        string _fromSQL = @" FROM T_CR_DYNAMICRPT T1
                                    INNER JOIN T_CR_DYNAMICENTRY T2 ON T1.FID=T2.FID
                                    INNER JOIN T_CR_DYNAMICDIMEDATA T3 ON T2.FENTRYID=T3.FENTRYID 
                                    INNER JOIN T_CR_DYNAMICITEMDATA T4 ON T2.FENTRYID=T4.FENTRYID
                                    INNER JOIN T_CR_RPTREPORTINFO T6 ON T1.FRptID=T6.FRPTID AND T6.FReportStatus='C'
                                    INNER JOIN T_BD_CURRENCY TB1 ON T1.FCURRENCYID=TB1.FCURRENCYID
                                    INNER JOIN T_BD_RPTITEMDATATYPE TB2 ON T4.FITEMDATATYPEID=TB2.FDATATYPEID
                                    INNER JOIN T_BD_RPTITEM TB3 ON T4.FITEMID=TB3.FITEMID
                                    INNER JOIN T_ORG_ORGANIZATIONS TB4 ON T1.FCOMPANYID=TB4.FORGID
                                    INNER JOIN T_ORG_ORGANIZATIONS TB5 ON T3.FBASEID=TB5.FORGID
                                    LEFT JOIN T_BD_CURRENCY_L TBL1 ON T1.FCURRENCYID=TBL1.FCURRENCYID AND TBL1.FLOCALEID={7}
                                    LEFT JOIN T_BD_RPTITEMDATATYPE_L TBL2 ON T4.FITEMDATATYPEID=TBL2.FDATATYPEID AND TBL2.FLOCALEID={7} 
                                    LEFT JOIN T_BD_RPTITEM_L TBL3 ON T4.FITEMID=TBL3.FITEMID AND TBL3.FLOCALEID={7}                                   
                                    LEFT JOIN T_ORG_ORGANIZATIONS_L TBL4 ON T1.FCOMPANYID=TBL4.FORGID AND TBL4.FLOCALEID={7} 
                                    LEFT JOIN T_BD_AMOUNTUNIT_L TBL6 ON T1.FCURRENCYUNITID=TBL6.FID AND TBL6.FLOCALEID={7}
                                    WHERE T1.FRPTTYPE={0} AND T2.FElimTypeID={1} AND T2.FTransTypeID={3} AND T1.FSCOPETYPEID={2} AND
                                    T1.FYEAR={4} AND T1.FPERIOD={5} AND T1.FCYCLEID={6} AND (T3.Fdimensionid=1 OR T3.Fdimensionid=2) AND (T4.FItemValue>0 OR T4.FItemValue<0)";

        /// <summary>
        /// Assigned in BuilderReportSqlAndTempTable and read by the SQL builders for scope, scope
        /// type, version, year, period and cycle, so it must be set before any of them run.
        /// </summary>
        private ReportManageInfo _reportInfo; //报表视图的头基本信息
        /// <summary>
        /// Not reassigned when ElimTypeID is absent, so it keeps its earlier value, which is 0 on a
        /// new instance.
        /// </summary>
        private int _eliminationTypeId;       //抵消类型
        /// <summary>
        /// Follows the same rule for TransTypeID and fills {3} of _fromSQL.
        /// </summary>
        private int _transTypeId;             //抵消方式ID

        // 初始化
        public override void Initialize()
        {
            // 创建金额精度控制列
            DecimalControlField amountField = new DecimalControlField();
            // Each FITEMVALUE is shown with the number of decimals held in the same row's
            // FAMOUNTDIGITS, so amounts round to their own currency's precision.
            amountField.ByDecimalControlFieldName = "FITEMVALUE";
            amountField.DecimalControlFieldName = "FAMOUNTDIGITS";            // ReportProperty为BOS中ReportBaseService的属性，ReportProperty的类型为ReportProperty
            this.ReportProperty.DecimalControlFieldList = new List<DecimalControlField>() { amountField };
        }

        /// <summary>
        /// 生成创建临时表的SQL语句
        /// </summary>
        /// <param name="filter">过滤参数</param>
        /// <param name="tableName">临时表名</param>
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            // The report must be opened with an OpenParameter dictionary that holds
            // ReportManageInfo; ElimTypeID and TransTypeID are optional.
            Dictionary<string, object> customParams = filter.CustomParams["OpenParameter"] as Dictionary<string, object>;

            // Stored before GetCreateTmpTableSql runs, because the source query reads scope,
            // period and version from it.
            _reportInfo = customParams["ReportManageInfo"] as ReportManageInfo;
            if (customParams.ContainsKey("ElimTypeID"))
            {
                _eliminationTypeId = Convert.ToInt32(customParams["ElimTypeID"]);
            }
            if (customParams.ContainsKey("TransTypeID"))
            {
                _transTypeId = Convert.ToInt32(customParams["TransTypeID"]);
            }

            // Collects the filter temp tables that CreateWhereSql creates while it builds the
            // WHERE text.
            List<string> lstTempTableName = new List<string>();
            string strCreateTableSQL = GetCreateTmpTableSql(filter, tableName, lstTempTableName);

            // Runs the SELECT ... INTO that creates and fills tableName; the filter temp tables
            // are dropped only afterwards, so they exist while this statement runs.
            DBUtils.Execute(this.Context, strCreateTableSQL);
            //清除创建的临时表
            CommonFunction.DropTempTable(this.Context, lstTempTableName, true);
        }


        /// <summary>
        /// 根据过滤参数，生成创建临时表的Sql
        /// </summary>
        private string GetCreateTmpTableSql(IRptParams filter, string tmpTableName, List<string> lstTempTableName)
        {
            // KSQL_SEQ is used as a format string whose {0} receives the sort order: the user's
            // sort string, or company then currency ascending when none is set.
            if (string.IsNullOrWhiteSpace(filter.FilterParameter.SortString))
            {
                KSQL_SEQ = string.Format(KSQL_SEQ, " FCOMPANYID asc,Fcurrencyid asc");
            }
            else
            {
                KSQL_SEQ = string.Format(KSQL_SEQ, filter.FilterParameter.SortString);
            }
            
            KSQL_SEQ = string.Format(KSQL_SEQ, " FCOMPANYID asc");

            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append(this._selectInto);
            // The formatted KSQL_SEQ becomes one extra column after the fixed list.
            sbSQL.AppendFormat(",{0}", this.KSQL_SEQ);
            // Wraps the source query as the derived table DATA and creates the temp table through
            // SELECT ... INTO, ordered by company and currency. Example: for table TMP1 the shape
            // is SELECT FID, ..., sequence column INTO TMP1 FROM (SELECT ... WHERE ... AND ...)
            // DATA ORDER BY FCOMPANYID,Fcurrencyid.
            sbSQL.AppendFormat(" INTO {0} FROM ({1}) DATA ORDER BY FCOMPANYID,Fcurrencyid", tmpTableName,
                this.CreateReportSourceSql(filter, lstTempTableName));
            
            return sbSQL.ToString();
        }

        /// <summary>
        /// 生成报表源的SQL
        /// </summary>
        private string CreateReportSourceSql(IRptParams filter, List<string> lstTempTableName)
        {
            //取全部数据源
            StringBuilder sbSQL = new StringBuilder();
            // _selectSQL and the formatted _fromSQL form one query, and CreateWhereSql keeps
            // appending conditions to its open WHERE.
            sbSQL.AppendLine(_selectSQL);
            //报表核心源表
            sbSQL.AppendFormat(_fromSQL, ELIMINATION_RPTTYPE, _eliminationTypeId, _reportInfo.ScopeTypeID, _transTypeId, _reportInfo.CurrentYear, _reportInfo.CurrentPeriod, _reportInfo.ReportCycle, Context.UserLocale.LCID);
            // where
            CreateWhereSql(filter, sbSQL, lstTempTableName);

            return sbSQL.ToString();
        }

        /// <summary>
        /// 生成Where语句
        /// </summary>
        /// <remarks>
        /// 当筛选的条件暂不满足提供的条件组合时，请将筛选条件生成临时表，并通过JOIN INNER的方式来筛选
        /// </remarks>
        private void CreateWhereSql(IRptParams filter, StringBuilder sbSql, List<string> lstTempTableName)
        {
            // The custom filter form supplies the organization IDs, the currency and the item list
            // EntityTo.
            DynamicObject dyFilterObj = filter.FilterParameter.CustomFilter;

            long currentOrgId = 0;
            // Only a non-blank string value is parsed; any other value, null included, leaves 0,
            // which adds no company condition. A non-numeric string makes Convert.ToInt64 throw.
            if (!string.IsNullOrWhiteSpace(dyFilterObj["CurrentOrgID"] as string))
            {
                currentOrgId = Convert.ToInt64(dyFilterObj["CurrentOrgID"]);
            }
            long relateOrgId = 0;
            // The same rule applies to the related organization, which is matched against the
            // dimension row's FBASEID.
            if (!string.IsNullOrWhiteSpace(dyFilterObj["RelateOrgID"] as string))
            {
                relateOrgId = Convert.ToInt64(dyFilterObj["RelateOrgID"]);
            }
            // Convert.ToInt32 turns a null currency into 0, and a value of 0 or less adds no
            // currency condition.
            int iCurrencyID = Convert.ToInt32(dyFilterObj["CurrencyID_ID"]);

            if (currentOrgId > 0)
            {
                sbSql.AppendFormat(" AND T1.FCOMPANYID={0}", currentOrgId);
            }
            if (relateOrgId > 0)
            {
                sbSql.AppendFormat(" AND T3.FBASEID={0}", relateOrgId);
            }

            if (iCurrencyID > 0)
            {
                sbSql.AppendFormat(" AND T1.FCURRENCYID={0}", iCurrencyID);
            }

            // 项目列表
            DynamicObjectCollection colItem = dyFilterObj["EntityTo"] as DynamicObjectCollection;
            // Item IDs are joined into an IN list: rows 101 and 205 give ' AND T4.FITEMID in
            // (101,205)', while an empty list adds no condition.
            if (colItem.Count > 0)
            {
                sbSql.AppendFormat(" AND T4.FITEMID in ({0})", string.Join(",", colItem.Select(item => Convert.ToInt32(item["ItemIDTo_ID"])).ToArray()));
            }
            //追加用户自由过滤条件
            if (!string.IsNullOrWhiteSpace(filter.FilterParameter.FilterString))
            {
                // Every occurrence of FITEMDATATYPEID in the user's filter text is replaced as
                // plain text by TBL2.FNAME, so that condition is tested against the localized data
                // type name.
                sbSql.AppendFormat(" AND {0}", filter.FilterParameter.FilterString.Replace("FITEMDATATYPEID", "TBL2.FNAME"));
            }
             
            #region 组织
            // ScopeID -1 chooses the filter by the user's permitted organizations; any other value
            // is used as the consolidation scope ID.
            switch (this._reportInfo.ScopeID)
            {
                case -1:
                    {
                        //--暂未生成合并范围,报表取值有权限的组织
                        var listPermOrg = ServiceFactory.GetPermissionService(this.Context).GetUserOrg(this.Context);
                        // CreateFilterTempTable fills tempTableName through ref and returns a
                        // condition on TB5.FORGID. Renaming the alias reuses it for TB4, so a row
                        // passes when either the reporting company or the related company is
                        // permitted.
                        if(listPermOrg.Count > 0)
                        {
                            List<string> lstOrgID = listPermOrg.Select(o => Convert.ToString(o.Id)).ToList();

                            string tempTableName = string.Empty;
                            string relateOrgFilter = FINCommonFunc.CreateFilterTempTable(Context, ref tempTableName, lstOrgID, "TB5.FORGID", false);

                            // Recorded so that BuilderReportSqlAndTempTable drops it after the
                            // main statement.
                            lstTempTableName.Add(tempTableName);
                            string companyFilter = relateOrgFilter.Replace("TB5","TB4");
                            sbSql.AppendFormat(" AND({0} OR {1})", companyFilter, relateOrgFilter);
                        }
                        else
                        {
                            // With no permitted organization, the always-false condition returns
                            // no rows instead of all rows.
                            sbSql.Append(" AND 1=2");
                        }
                        
                    }
                    break;
                default:
                    {
                        // Limits rows to the chosen scope; the scope's member companies then
                        // restrict only the related company (TB5), not the reporting company.
                        sbSql.AppendFormat(" AND T1.FSCOPEID={0} ", _reportInfo.ScopeID);
                        

                        ScopeTypeService scopeService = new ScopeTypeService();
                        // Member companies come from the scope type and version in _reportInfo,
                        // and Distinct removes repeated IDs before the temp table is filled.
                        DynamicObjectCollection scopeComps = scopeService.GetCompanyInScopeType(Context, _reportInfo.ScopeTypeID, _reportInfo.Version);
                        if (scopeComps.Count > 0)
                        {
                            List<string> lstOrgID = scopeComps.Select(c => Convert.ToString(c["FCompanyId"])).Distinct().ToList();
                            string tempTableName = string.Empty;
                            string relateOrgFilter = FINCommonFunc.CreateFilterTempTable(Context, ref tempTableName, lstOrgID, "TB5.FORGID", false);
                            sbSql.Append(" AND " + relateOrgFilter);
                            lstTempTableName.Add(tempTableName);
                        }
                        else
                        {
                            // A scope without companies yields no rows.
                            sbSql.Append(" AND 1=2");
                        }
                    }
                    break;
            }

            #endregion
        }
    }
}
