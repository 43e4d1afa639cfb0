// Stand-in for the host platform's services: plain readers of the schema's tables.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.KDSReportCommon.Enums;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Contracts
{
    public static class ServiceFactory
    {
        public static IViewService GetViewService(Context ctx)
        {
            return new ViewService();
        }

        public static PermissionService GetPermissionService(Context ctx)
        {
            return new PermissionService();
        }

        public static KDSCommonService GetKDSCommonService(Context ctx)
        {
            return new KDSCommonService();
        }
    }

    public interface IViewService
    {
        DynamicObject[] Load(Context ctx, string formId, List<SelectorItemInfo> items, OQLFilter filter);
    }

    /// <summary>Reads the selected fields of a form's main table (T_ + form id); Id is its FID.</summary>
    public class ViewService : IViewService
    {
        /// <summary>
        /// Field keys and the filter text go straight into SQL, so the keys must be column names of
        /// T_ plus the form id; the platform's view service maps form fields through metadata
        /// instead.
        /// </summary>
        public DynamicObject[] Load(Context ctx, string formId, List<SelectorItemInfo> items, OQLFilter filter)
        {
            string sql = "SELECT " + string.Join(",", items.Select(i => i.Key)) + " FROM T_" + formId + " WHERE " + filter.Filter;
            DynamicObjectCollection rows = DBUtils.ExecuteDynamicObject(ctx, sql);
            rows.ForEach(row => row["Id"] = row["FID"]);
            return rows.ToArray();
        }
    }

    /// <summary>The organisations the user may use: the rows of T_SEC_USERORG.</summary>
    public class PermissionService
    {
        public List<OrgInfo> GetUserOrg(Context ctx)
        {
            return DBUtils.ExecuteDynamicObject(ctx, "SELECT FORGID FROM T_SEC_USERORG")
                .Select(row => new OrgInfo { Id = Convert.ToInt64(row["FORGID"]) }).ToList();
        }
    }

    /// <summary>Item data is not archived here: every year lives in the current item-data table.</summary>
    public class KDSCommonService
    {
        public string GetItemDataFiledYear(Context ctx, int year)
        {
            return string.Empty;
        }
    }
}

namespace Kingdee.BOS.Core.Permission
{
    public class OrgInfo
    {
        public long Id { get; set; }
    }
}

namespace Kingdee.BOS.Core.Metadata
{
    public class SelectorItemInfo
    {
        public string Key { get; set; }

        public static List<SelectorItemInfo> CreateItems(params string[] keys)
        {
            return keys.Select(key => new SelectorItemInfo { Key = key }).ToList();
        }
    }

    public class FormMetadata
    {
        public BusinessInfo BusinessInfo { get; set; }
    }

    public class BusinessInfo
    {
        public DynamicObjectType GetDynamicObjectType()
        {
            return new DynamicObjectType();
        }
    }
}

namespace Kingdee.BOS.Orm
{
    /// <summary>A condition on a form's main table, in SQL.</summary>
    public class OQLFilter
    {
        public string Filter { get; set; }

        public static OQLFilter CreateHeadEntityFilter(string filter)
        {
            return new OQLFilter { Filter = filter };
        }
    }
}

namespace Kingdee.BOS.ServiceHelper
{
    public static class MetaDataServiceHelper
    {
        /// <summary>
        /// formId is ignored and the metadata returned is empty in this stub, unlike the platform,
        /// which loads the form's actual metadata.
        /// </summary>
        public static FormMetadata Load(Context ctx, string formId)
        {
            return new FormMetadata { BusinessInfo = new BusinessInfo() };
        }
    }

    public static class BusinessDataServiceHelper
    {
        /// <summary>
        /// Loads profit systems (BD_ProfitSystem, the one form read through here): Id and Name from
        /// T_BD_PROFITSYSTEM and its _L table, and ProfitCenterEntity rows from T_BD_PROFITCENTER.
        /// </summary>
        public static DynamicObject[] LoadFromCache(Context ctx, object[] pkArray, DynamicObjectType type)
        {
            List<DynamicObject> result = new List<DynamicObject>();
            foreach (object pk in pkArray)
            {
                SqlParam[] paramList = { new SqlParam("@FID", KDDbType.Int32, Convert.ToInt32(pk)), new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID) };
                foreach (DynamicObject row in DBUtils.ExecuteDynamicObject(ctx, @"SELECT M.FPROFITSYSTEMID, L.FNAME FROM T_BD_PROFITSYSTEM M
                    LEFT JOIN T_BD_PROFITSYSTEM_L L ON L.FPROFITSYSTEMID=M.FPROFITSYSTEMID AND L.FLOCALEID=@FLOCALEID WHERE M.FPROFITSYSTEMID=@FID", paramList))
                {
                    DynamicObject profitSystem = new DynamicObject();
                    profitSystem["Id"] = row["FPROFITSYSTEMID"];
                    profitSystem["Name"] = row["FNAME"];
                    DynamicObjectCollection entries = new DynamicObjectCollection();
                    foreach (DynamicObject centre in DBUtils.ExecuteDynamicObject(ctx, @"SELECT C.FPROFITCENTERID, C.FPARENTPROFITCENTERID, L.FNAME FROM T_BD_PROFITCENTER C
                        LEFT JOIN T_BD_PROFITCENTER_L L ON L.FPROFITCENTERID=C.FPROFITCENTERID AND L.FLOCALEID=@FLOCALEID WHERE C.FPROFITSYSTEMID=@FID", paramList))
                    {
                        DynamicObject entry = new DynamicObject();
                        entry["Id"] = centre["FPROFITCENTERID"];
                        entry["ParentProfitCenterId_Id"] = centre["FPARENTPROFITCENTERID"] ?? 0;
                        entry["ProfitCenterName"] = centre["FNAME"];
                        entries.Add(entry);
                    }
                    profitSystem["ProfitCenterEntity"] = entries;
                    result.Add(profitSystem);
                }
            }
            return result.ToArray();
        }
    }
}

namespace Kingdee.BOS.KDSReportCommon.Enums
{
    public static class KDSEnums
    {
        /// <summary>Report cycles; the same ids are every FCYCLEID column.</summary>
        public enum enuCycle
        {
            Month = 1,
            Quarter = 2,
            Year = 3,
            Day = 4
        }
    }
}

namespace Kingdee.BOS.KDSReportCommon
{
    public static class CommonHelper
    {
        /// <summary>The period before the given one in its cycle.</summary>
        public static Tuple<int, int> GetPreviousYearAndPeriod(KDSEnums.enuCycle cycle, int year, int period)
        {
            if (period > 1)
            {
                return Tuple.Create(year, period - 1);
            }
            switch (cycle)
            {
                case KDSEnums.enuCycle.Month:
                    return Tuple.Create(year - 1, 12);
                case KDSEnums.enuCycle.Quarter:
                    return Tuple.Create(year - 1, 4);
                case KDSEnums.enuCycle.Day:
                    return Tuple.Create(year - 1, DateTime.IsLeapYear(year - 1) ? 366 : 365);
                default:
                    return Tuple.Create(year - 1, 1);
            }
        }
    }
}

namespace Kingdee.BOS.KDSReportEntity.BusinessClass
{
    /// <summary>The names of the item-data tables of an archive version ("" is the current data).</summary>
    public class ItemDataFileTableModel
    {
        public ItemDataFileTableModel(string version)
        {
            KDS_RptItemData = "T_KDS_RPTITEMDATA" + version;
        }

        public string KDS_RptItemData { get; }
    }
}
