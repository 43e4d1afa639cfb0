/*
 * Plain settable values that RptParams fills by reflection, matching JSON keys to these property
 * names.
 */
namespace IxbeNo.FIN.CR.Common.BusinessEntity
{
    /// <summary>
    /// 报表管理器打开报表时传入的报表信息（合并方案、合并范围、周期、年度、期间、版本）
    /// </summary>
    public class ReportManageInfo
    {
        public long ScopeTypeID { get; set; }

        public long ScopeID { get; set; }

        public int ReportCycle { get; set; }

        public int CurrentYear { get; set; }

        public int CurrentPeriod { get; set; }

        public int Version { get; set; }
    }
}
