/*
 * Defines the base for items built from parsed dictionaries. Properties marked with ItemField name
 * a key, or a dotted path into nested dictionaries, and LoadFrom copies each matched value onto
 * the object by reflection. ItemField resolves the path and falls back to null or a caller's
 * default when any step is missing. Items order by StartDate through CompareTo, while Priority is
 * a separate number fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace NorvoNia.Crm.Models
{
    public class Item : IComparable
    {
        [ItemField("id")]
        public string Id { get; set; }
        [ItemField("startDate")]
        public DateTime StartDate { get; set; }
        [ItemField("endDate")]
        public DateTime EndDate { get; set; }

        public int Priority
        {
            get
            {
                return _Priority;
            }
        }
        private int _Priority = int.MaxValue;

        public Item(int priority)
        {
            _Priority = priority;
        }

        /// <summary>
        /// Compares by StartDate only, so sorting or Max picks the latest start; a non-Item
        /// argument counts as equal rather than throwing.
        /// </summary>
        public int CompareTo(object other)
        {
            if (!(other is Item)) return 0;
            return StartDate.CompareTo(((Item)other).StartDate);
        }

        public Item LoadFrom(Dictionary<string, object> dict)
        {
            // GetType returns the runtime subclass, so subclass properties such as a url field are
            // filled too.
            PropertyInfo[] props = this.GetType().GetProperties();
            // Numeric dates are read as milliseconds since the Unix epoch in UTC, e.g. 86400000
            // gives 1970-01-02 00:00 UTC; any other value present under the key yields the local
            // current time.
            Func<object, DateTime> dateConvertor = (value) =>
            {
                if (value is long)
                {
                    long longValue = (long)value;
                    return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(longValue);
                }
                else
                {
                    return DateTime.Now;
                }
            };
            foreach (PropertyInfo propInfo in props)
            {
                ItemField attr = System.Attribute.GetCustomAttribute(propInfo, typeof(ItemField)) as ItemField;
                if (attr != null)
                {
                    if (propInfo.PropertyType == typeof(string))
                    {
                        propInfo.SetValue(this, attr.GetFieldValue<string>(dict, null));
                    } else if (propInfo.PropertyType == typeof(DateTime))
                    {
                        // A missing date key leaves DateTime.MaxValue, while a present non-long
                        // value becomes the current time through the convertor.
                        propInfo.SetValue(this, attr.GetFieldValue<DateTime>(dict, DateTime.MaxValue, dateConvertor));
                    } else if (propInfo.PropertyType == typeof(bool))
                    {
                        propInfo.SetValue(this, attr.GetFieldValue<bool>(dict, false));
                    }
                    else
                    {
                        // Other property types take the raw value; a type mismatch makes SetValue
                        // throw, and the exception is swallowed, leaving the property unchanged.
                        try
                        {
                            propInfo.SetValue(this, attr.GetFieldValue(dict));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            return this;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ItemField : System.Attribute
    {
        public string FieldName { get; set; }

        public ItemField(string fieldName)
        {
            FieldName = fieldName;
        }

        public object GetFieldValue(Dictionary<string, object> source)
        {
            if (FieldName == null)
            {
                return null;
            }
            // A name like a.b walks into source[a] as a dictionary and reads key b there; empty
            // segments from repeated dots are dropped.
            string[] keys = FieldName.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, object> cur = source;
            for(int i = 0; i < keys.Length - 1; i++)
            {
                string key = keys[i];
                // A missing intermediate key gives null, like one that is not a dictionary.
                if (cur.ContainsKey(key))
                {
                    cur = cur[key] as Dictionary<string, object>;
                }
                else
                {
                    cur = null;
                }
                if (cur == null)
                {
                    return null;
                }
            }
            if (cur != null && cur.ContainsKey(keys[keys.Length - 1]))
            {
                return cur[keys[keys.Length - 1]];
    }
            return null;
        }

        /// <summary>
        /// Walks the path the same way as the untyped version; a missing key or a non-dictionary
        /// step returns defaultValue, and with no convertor the found value is cast directly to T,
        /// so a value of another type makes the cast throw.
        /// </summary>
        public T GetFieldValue<T>(Dictionary<string, object> source, T defaultValue, Func<object, T> convertor=null)
        {
            if (FieldName == null)
            {
                return defaultValue;
            }
            string[] keys = FieldName.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, object> cur = source;
            for (int i = 0; i < keys.Length - 1; i++)
            {
                string key = keys[i];
                if (cur.ContainsKey(key))
                {
                    cur = cur[key] as Dictionary<string, object>;
                }
                else
                {
                    cur = null;
                }
                if (cur == null)
                {
                    return defaultValue;
                }
            }
            if (cur != null && cur.ContainsKey(keys[keys.Length - 1]))
            {
                // try to convert the value and if convertor is provided -> use it
                object val = cur[keys[keys.Length - 1]];
                if (convertor != null)
                {
                    return convertor.Invoke(val);
                }
                else
                {
                    return (T)val;
                }
            }
            return defaultValue;
        }
    }
}
