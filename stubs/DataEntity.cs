// Stand-in for the host platform: the bag of named values that filters, rows and business data travel in.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Orm.DataEntity
{
    /// <summary>Named values, names case-insensitive, a missing name reads as null; also read by position.</summary>
    public class DynamicObject
    {
        private readonly List<string> _names = new List<string>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string name]
        {
            get { return _values.TryGetValue(name, out object value) ? value : null; }
            set
            {
                if (!_values.ContainsKey(name))
                {
                    _names.Add(name);
                }
                _values[name] = value;
            }
        }

        public object this[int index]
        {
            get { return _values[_names[index]]; }
        }
    }

    public class DynamicObjectCollection : List<DynamicObject>
    {
    }
}

namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    public class DynamicObjectType
    {
    }
}
