/*
 * Carries the values of report items flagged for forwarding from the previous period's dynamic
 * report data into the current one, for one scope type, scope and cycle. ForwardEachPeriod runs
 * periods 1 to the given period in ascending order. For each period it deletes existing target
 * values when isCover is set, then calls ForwardPeriod. ForwardPeriod reads the qualifying
 * previous-period rows and, through GetTargetReport and NextId, writes reports, entries, dimension
 * data and item data into the current period.
 */
using System;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.KDSReportCommon;
using Kingdee.BOS.KDSReportCommon.Enums;
using Kingdee.BOS.Orm.DataEntity;

namespace IxbeNo.FIN.CR.App.Core
{
    /// <summary>
    /// 报表项目结转：标记为结转（T_BD_RPTITEM.FISFORWARD=1）的项目，把上期数带到本期
    /// </summary>
    public class RptItemForwardService
    {
        /// <summary>
        /// Appended right after a column name so that the column only matches item ids whose
        /// T_BD_RPTITEM row has FISFORWARD=1; the leading space keeps it apart from that name.
        /// </summary>
        private const string ForwardItems = " IN (SELECT FITEMID FROM T_BD_RPTITEM WHERE FISFORWARD=1)";

        /// <summary>
        /// 从当年第一期起逐期结转到 period；isCover 为假时，期间已有的项目数据保持不变，为真时由上期同公司、数据种类的该项目数据覆盖
        /// </summary>
        public void ForwardEachPeriod(Context ctx, long scopeTypeId, long scopeId, int cycle, int year, int period, bool isCover)
        {
            // Ascending order matters: with period 3, period 1 is filled from its previous period,
            // then period 2 from period 1, including what was just copied, then period 3 from
            // period 2.
            for (int currentPeriod = 1; currentPeriod <= period; currentPeriod++)
            {
                Tuple<int, int> previous = CommonHelper.GetPreviousYearAndPeriod((KDSEnums.enuCycle)cycle, year, currentPeriod);
                // target holds only the current year and period, so GetTargetReport can add its
                // own @FID to it without the scope parameters.
                SqlParam[] target = { new SqlParam("@FYEAR", KDDbType.Int32, year), new SqlParam("@FPERIOD", KDDbType.Int32, currentPeriod) };
                SqlParam[] paramList = target.Concat(new[]
                {
                    new SqlParam("@FSCOPETYPEID", KDDbType.Int64, scopeTypeId), new SqlParam("@FSCOPEID", KDDbType.Int64, scopeId),
                    new SqlParam("@FCYCLEID", KDDbType.Int32, cycle), new SqlParam("@FPREYEAR", KDDbType.Int32, previous.Item1),
                    new SqlParam("@FPREPERIOD", KDDbType.Int32, previous.Item2)
                }).ToArray();
                if (isCover)
                {
                    // Deletes current-period values of forwarded items only where the previous
                    // period's report for the same company and report type also holds that item,
                    // so items with no source value survive. The deleted items then pass the NOT
                    // EXISTS test in ForwardPeriod and are copied again.
                    DBUtils.Execute(ctx, @"DELETE FROM T_CR_DYNAMICITEMDATA WHERE FITEMID" + ForwardItems + @" AND FENTRYID IN (SELECT TE.FENTRYID
                        FROM T_CR_DYNAMICRPT T INNER JOIN T_CR_DYNAMICENTRY TE ON TE.FID=T.FID INNER JOIN T_CR_DYNAMICRPT S ON S.FSCOPETYPEID=T.FSCOPETYPEID
                        AND S.FSCOPEID=T.FSCOPEID AND S.FCYCLEID=T.FCYCLEID AND S.FCOMPANYID=T.FCOMPANYID AND S.FRPTTYPE=T.FRPTTYPE
                        INNER JOIN T_CR_DYNAMICENTRY SE ON SE.FID=S.FID INNER JOIN T_CR_DYNAMICITEMDATA SD ON SD.FENTRYID=SE.FENTRYID
                        WHERE T.FSCOPETYPEID=@FSCOPETYPEID AND T.FSCOPEID=@FSCOPEID AND T.FCYCLEID=@FCYCLEID AND T.FYEAR=@FYEAR AND T.FPERIOD=@FPERIOD
                        AND S.FYEAR=@FPREYEAR AND S.FPERIOD=@FPREPERIOD AND SD.FITEMID=T_CR_DYNAMICITEMDATA.FITEMID)", paramList);
                }
                ForwardPeriod(ctx, paramList, target);
            }
        }

        /// <summary>
        /// 上期各公司、数据种类的结转项目数据，本期该公司、数据种类没有该项目数据时，连同维度复制到本期报表
        /// </summary>
        private void ForwardPeriod(Context ctx, SqlParam[] paramList, SqlParam[] target)
        {
            // An item is skipped if the current period already has it anywhere under the same
            // company and report type, whatever the entry or dimension values. The ORDER BY groups
            // rows by report and entry, which the change checks below rely on.
            DynamicObjectCollection sourceRows = DBUtils.ExecuteDynamicObject(ctx, @"SELECT S.FID, E.FENTRYID, D.FITEMID, D.FITEMDATATYPEID, D.FITEMVALUE
                FROM T_CR_DYNAMICRPT S INNER JOIN T_CR_DYNAMICENTRY E ON E.FID=S.FID INNER JOIN T_CR_DYNAMICITEMDATA D ON D.FENTRYID=E.FENTRYID
                WHERE D.FITEMID" + ForwardItems + @" AND S.FSCOPETYPEID=@FSCOPETYPEID AND S.FSCOPEID=@FSCOPEID AND S.FCYCLEID=@FCYCLEID
                AND S.FYEAR=@FPREYEAR AND S.FPERIOD=@FPREPERIOD AND NOT EXISTS (SELECT 1 FROM T_CR_DYNAMICRPT T
                    INNER JOIN T_CR_DYNAMICENTRY TE ON TE.FID=T.FID INNER JOIN T_CR_DYNAMICITEMDATA TD ON TD.FENTRYID=TE.FENTRYID
                    WHERE T.FSCOPETYPEID=S.FSCOPETYPEID AND T.FSCOPEID=S.FSCOPEID AND T.FCYCLEID=S.FCYCLEID AND T.FCOMPANYID=S.FCOMPANYID
                    AND T.FRPTTYPE=S.FRPTTYPE AND T.FYEAR=@FYEAR AND T.FPERIOD=@FPERIOD AND TD.FITEMID=D.FITEMID)
                ORDER BY S.FID, E.FENTRYID", paramList);
            // Zero means that no report or entry has been seen yet, so the first row always
            // triggers a lookup; stored ids must be nonzero for this to hold.
            long sourceId = 0, sourceEntryId = 0, targetId = 0, targetEntryId = 0;
            foreach (DynamicObject row in sourceRows)
            {
                // Example: rows (FID 10, entry 100, item A), (10, 100, B), (10, 101, A) give one
                // GetTargetReport call, two new entries and three item inserts.
                if (Convert.ToInt64(row["FID"]) != sourceId)
                {
                    sourceId = Convert.ToInt64(row["FID"]);
                    targetId = GetTargetReport(ctx, sourceId, target);
                }
                if (Convert.ToInt64(row["FENTRYID"]) != sourceEntryId)
                {
                    sourceEntryId = Convert.ToInt64(row["FENTRYID"]);
                    // Each source entry gets a new entry, even when the target report already has
                    // entries. The new entry copies FELIMTYPEID, FTRANSTYPEID and all the source
                    // entry's dimension rows, but only the qualifying item rows follow it.
                    targetEntryId = NextId(ctx, "FENTRYID", "T_CR_DYNAMICENTRY");
                    SqlParam[] entryParams = { new SqlParam("@FNEWID", KDDbType.Int64, targetEntryId), new SqlParam("@FENTRYID", KDDbType.Int64, sourceEntryId), new SqlParam("@FID", KDDbType.Int64, targetId) };
                    DBUtils.Execute(ctx, @"INSERT INTO T_CR_DYNAMICENTRY (FENTRYID, FID, FELIMTYPEID, FTRANSTYPEID)
                        SELECT @FNEWID, @FID, FELIMTYPEID, FTRANSTYPEID FROM T_CR_DYNAMICENTRY WHERE FENTRYID=@FENTRYID", entryParams);
                    DBUtils.Execute(ctx, @"INSERT INTO T_CR_DYNAMICDIMEDATA (FENTRYID, FDIMENSIONID, FBASEID, FNUMBER, FNAME)
                        SELECT @FNEWID, FDIMENSIONID, FBASEID, FNUMBER, FNAME FROM T_CR_DYNAMICDIMEDATA WHERE FENTRYID=@FENTRYID", entryParams);
                }
                DBUtils.Execute(ctx, "INSERT INTO T_CR_DYNAMICITEMDATA (FENTRYID, FITEMID, FITEMDATATYPEID, FITEMVALUE) VALUES (@FENTRYID, @FITEMID, @FITEMDATATYPEID, @FITEMVALUE)",
                    new SqlParam("@FENTRYID", KDDbType.Int64, targetEntryId), new SqlParam("@FITEMID", KDDbType.Int32, row["FITEMID"]),
                    new SqlParam("@FITEMDATATYPEID", KDDbType.Int32, row["FITEMDATATYPEID"]), new SqlParam("@FITEMVALUE", KDDbType.String, row["FITEMVALUE"]));
            }
        }

        /// <summary>
        /// 本期与上期报表同公司、数据种类、币别、金额单位的报表，没有则按上期报表新建
        /// </summary>
        private long GetTargetReport(Context ctx, long sourceId, SqlParam[] target)
        {
            SqlParam[] reportParams = target.Append(new SqlParam("@FID", KDDbType.Int64, sourceId)).ToArray();
            // Matches the current-period report with the same scope, cycle, company, report type,
            // currency and currency unit; the default 0 comes back when there is none.
            long targetId = DBUtils.ExecuteScalar(ctx, @"SELECT T.FID FROM T_CR_DYNAMICRPT S INNER JOIN T_CR_DYNAMICRPT T
                ON T.FSCOPETYPEID=S.FSCOPETYPEID AND T.FSCOPEID=S.FSCOPEID AND T.FCYCLEID=S.FCYCLEID AND T.FCOMPANYID=S.FCOMPANYID AND T.FRPTTYPE=S.FRPTTYPE
                AND T.FCURRENCYID=S.FCURRENCYID AND T.FCURRENCYUNITID=S.FCURRENCYUNITID AND T.FYEAR=@FYEAR AND T.FPERIOD=@FPERIOD WHERE S.FID=@FID", 0L, reportParams);
            if (targetId == 0)
            {
                // The new report copies FRPTID and the key columns of the source report and takes
                // only its year and period from target.
                targetId = NextId(ctx, "FID", "T_CR_DYNAMICRPT");
                DBUtils.Execute(ctx, @"INSERT INTO T_CR_DYNAMICRPT (FID, FRPTID, FSCOPETYPEID, FSCOPEID, FCOMPANYID, FYEAR, FPERIOD, FCYCLEID, FCURRENCYID, FCURRENCYUNITID, FRPTTYPE)
                    SELECT @FNEWID, FRPTID, FSCOPETYPEID, FSCOPEID, FCOMPANYID, @FYEAR, @FPERIOD, FCYCLEID, FCURRENCYID, FCURRENCYUNITID, FRPTTYPE FROM T_CR_DYNAMICRPT WHERE FID=@FID",
                    reportParams.Append(new SqlParam("@FNEWID", KDDbType.Int64, targetId)).ToArray());
            }
            return targetId;
        }

        private long NextId(Context ctx, string idField, string tableName)
        {
            // The next id is the column's current maximum plus one, or 1 for an empty table: with
            // a MAX of 57 it returns 58.
            return DBUtils.ExecuteScalar(ctx, "SELECT COALESCE(MAX(" + idField + "),0)+1 FROM " + tableName, 1L);
        }
    }
}
