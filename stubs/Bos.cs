// Stand-in for the host platform: the context, texts, SQL parameters and small utilities the plug-ins call.
using System;
using System.Globalization;

namespace Kingdee.BOS
{
    /// <summary>The user's session: locale and database (setting REPORT_DB).</summary>
    public class Context
    {
        public CultureInfo UserLocale { get; set; } = new CultureInfo("zh-CN");

        public string ConnectionString { get; set; } =
            Environment.GetEnvironmentVariable("REPORT_DB") ?? "Host=/tmp/report-db;Database=report;Username=postgres";
    }

    public class LocaleValue
    {
        private readonly string _text;

        public LocaleValue(string text, int lcid = 2052)
        {
            _text = text;
        }

        public override string ToString()
        {
            return _text;
        }
    }

    public enum SubSystemType
    {
        FIN,
        HR,
        REPORT
    }

    public enum KDDbType
    {
        AnsiString,
        String,
        Int16,
        Int32,
        Int64,
        udt_inttable
    }

    /// <summary>A named SQL parameter; a udt_inttable value is an array.</summary>
    public class SqlParam
    {
        public SqlParam(string name, KDDbType dbType, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }
}

namespace Kingdee.BOS.Resource
{
    /// <summary>There are no resource files: each text is its given default.</summary>
    public static class ResManager
    {
        public static string LoadKDString(string text, string id, SubSystemType subSystem, params object[] args)
        {
            return text;
        }
    }
}

namespace Kingdee.BOS.Util
{
    [AttributeUsage(AttributeTargets.Class)]
    public class HotUpdateAttribute : Attribute
    {
    }

    public static class ObjectUtils
    {
        public static bool IsNullOrEmptyOrWhiteSpace(object value)
        {
            return value == null || value == DBNull.Value || string.IsNullOrWhiteSpace(value.ToString());
        }
    }

    public static class StringUtils
    {
        /// <summary>A subquery with one column FID over the array parameter.</summary>
        public static string GetSqlWithCardinality(int count, string paramName)
        {
            return "(SELECT UNNEST(" + paramName + ") AS FID)";
        }
    }

    public static class MathUtil
    {
        public static decimal Round(decimal value, int decimals)
        {
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }
    }
}
