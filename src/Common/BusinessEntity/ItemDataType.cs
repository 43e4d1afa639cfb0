/*
 * Data-type natures that the queries compare against DT.FDATATYPE to route an amount into the
 * money or the quantity column.
 */
namespace IxbeNo.FIN.CR.Common.BusinessEntity
{
    /// <summary>
    /// 项目数据类型的性质（T_BD_RPTITEMDATATYPE.FDATATYPE）：金额或数量
    /// </summary>
    public enum ItemDataType
    {
        MONEY = 1,
        QUANTITY = 2
    }
}
