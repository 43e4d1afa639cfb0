/*
 * Builds the filter object a report receives, from a JSON file. Parse reads CustomFilter into a
 * DynamicObject tree and takes the filter and sort strings. It stores every OpenParameter entry in
 * a dictionary under CustomParams["OpenParameter"], turning the ReportManageInfo entry into its
 * typed class. Read maps each JSON kind recursively to an object, collection, number, string or
 * boolean.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Orm.DataEntity;
using IxbeNo.FIN.CR.Common.BusinessEntity;

namespace ReportExample
{
    /// <summary>
    /// The user's filter as the host hands it to a report, read from a filter file.
    /// </summary>
    public class RptParams : IRptParams
    {
        public FilterParameter FilterParameter { get; } = new FilterParameter();

        public Dictionary<string, object> CustomParams { get; } = new Dictionary<string, object>();

        public static RptParams Parse(string json)
        {
            RptParams filter = new RptParams();
            JsonElement root = JsonDocument.Parse(json).RootElement;
            // GetProperty throws when CustomFilter is absent, and the cast requires a JSON object
            // there.
            filter.FilterParameter.CustomFilter = (DynamicObject)Read(root.GetProperty("CustomFilter"));
            filter.FilterParameter.FilterString = root.TryGetProperty("FilterString", out JsonElement text) ? text.GetString() : "";
            filter.FilterParameter.SortString = root.TryGetProperty("SortString", out text) ? text.GetString() : "";
            Dictionary<string, object> openParameter = new Dictionary<string, object>();
            if (root.TryGetProperty("OpenParameter", out JsonElement open))
            {
                foreach (JsonProperty property in open.EnumerateObject())
                {
                    // Only the ReportManageInfo key is typed; every other value keeps the shape
                    // Read gives it.
                    openParameter[property.Name] = property.Name == "ReportManageInfo"
                        ? ToReportManageInfo((DynamicObject)Read(property.Value)) : Read(property.Value);
                }
            }
            // Stored even when the file has no OpenParameter, so a report always finds at least an
            // empty dictionary.
            filter.CustomParams["OpenParameter"] = openParameter;
            return filter;
        }

        private static object Read(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    DynamicObject dynamicObject = new DynamicObject();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        dynamicObject[property.Name] = Read(property.Value);
                    }
                    return dynamicObject;
                case JsonValueKind.Array:
                    DynamicObjectCollection collection = new DynamicObjectCollection();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        // Each array item is cast to DynamicObject, so arrays must hold JSON
                        // objects.
                        collection.Add((DynamicObject)Read(item));
                    }
                    return collection;
                case JsonValueKind.Number:
                    // Whole numbers that fit in 64 bits become long and others decimal: 42 gives
                    // 42L, 2.5 gives 2.5m, and 3.0 gives decimal 3.0 because TryGetInt64 rejects
                    // the fraction.
                    return element.TryGetInt64(out long whole) ? (object)whole : element.GetDecimal();
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return element.GetBoolean();
                default:
                    // JSON null, and any kind not handled above, maps to null.
                    return null;
            }
        }

        private static ReportManageInfo ToReportManageInfo(DynamicObject values)
        {
            ReportManageInfo info = new ReportManageInfo();
            foreach (PropertyInfo property in typeof(ReportManageInfo).GetProperties())
            {
                // A null value leaves the property at its default of 0.
                if (values[property.Name] != null)
                {
                    // ChangeType converts the long that Read produced to int for the int
                    // properties, and throws for values outside the int range.
                    property.SetValue(info, System.Convert.ChangeType(values[property.Name], property.PropertyType));
                }
            }
            return info;
        }
    }
}
