/*
 * Report type codes with their stored numbers, followed by two namespace declarations that hold no
 * types.
 */
namespace IxbeNo.FIN.CR.Common.BusinessEntity.ReportEntity
{
    /// <summary>
    /// 管理报表类型（T_KDS_RPT.FRPTTYPE）
    /// </summary>
    public enum ReportTypeEnum
    {
        REPORT_RPT = 1,
        RPT_PROFITABILITY = 51
    }
}

// 报表插件引用、尚无类型的命名空间
namespace IxbeNo.FIN.CR.Common.BusinessEntity.BaseData { }
namespace IxbeNo.FIN.CR.App.Core.KDSFormula { }
