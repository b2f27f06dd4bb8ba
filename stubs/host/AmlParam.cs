// Stand-in for the host's step parameters: one step element of a task file, its attributes as
// parameters and its child elements as objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace AutoMate.Plugins
{
    public class AmlParam
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private List<XElement> objects = new List<XElement>();

        public AmlParam() { }

        public AmlParam(XElement step)
        {
            foreach (XAttribute a in step.Attributes()) values[a.Name.LocalName] = a.Value;
            objects = step.Elements().ToList();
        }

        public IEnumerable<string> Keys { get { return values.Keys; } }

        public XElement ToElement(string tag)
        {
            return new XElement(tag, values.Select(v => new XAttribute(v.Key, v.Value)), objects);
        }

        public bool Has(string key) { return values.ContainsKey(key); }

        public string GetString(string key) { return GetString(key, string.Empty); }

        public string GetString(string key, string defaultValue)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public bool GetBoolean(string key) { return GetBoolean(key, false); }

        public bool GetBoolean(string key, bool defaultValue)
        {
            if (!Has(key)) return defaultValue;
            string value = values[key].Trim();
            return value.Equals("yes", StringComparison.OrdinalIgnoreCase) || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public T GetEnum<T>(string key, T defaultValue) where T : struct
        {
            if (!Has(key)) return defaultValue;
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                EnumMarkupAttribute markup = field.GetCustomAttribute<EnumMarkupAttribute>();
                if (field.Name.Equals(values[key], StringComparison.OrdinalIgnoreCase) ||
                    (markup != null && values[key].Equals(markup.Parameter, StringComparison.OrdinalIgnoreCase)))
                    return (T)field.GetValue(null);
            }
            return defaultValue;
        }

        public T GetEnum<T>(string key, T defaultValue, bool strict) where T : struct { return GetEnum(key, defaultValue); }

        /// <summary>Null, empty text and false are not written (their absence reads back the same).</summary>
        public void Set(string key, object value) { Set(key, value, false); }

        /// <summary>With always set, a false or empty value is written too.</summary>
        public void Set(string key, object value, bool always)
        {
            string text = ToText(value);
            if (text == null || (!always && (text.Length == 0 || false.Equals(value)))) values.Remove(key);
            else values[key] = text;
        }

        private static string ToText(object value)
        {
            if (value == null) return null;
            if (value is bool) return (bool)value ? "yes" : "no";
            if (value is Enum)
            {
                EnumMarkupAttribute markup = value.GetType().GetField(value.ToString()).GetCustomAttribute<EnumMarkupAttribute>();
                return markup != null && markup.Parameter != null ? markup.Parameter : value.ToString();
            }
            return value.ToString();
        }

        /// <summary>Like a parameter, a missing attribute reads as "" (and "" is not written back).</summary>
        public IEnumerable<T> GetObjects<T>() where T : new()
        {
            return objects.Select(e =>
            {
                T item = new T();
                foreach (PropertyInfo prop in SerializedProperties(typeof(T)))
                {
                    XAttribute a = e.Attributes().FirstOrDefault(x => x.Name.LocalName.Equals(prop.Name, StringComparison.OrdinalIgnoreCase));
                    prop.SetValue(item, a != null ? a.Value : string.Empty);
                }
                return item;
            }).ToList();
        }

        public void AddObjects<T>(IEnumerable<T> items)
        {
            foreach (T item in items)
                objects.Add(new XElement(typeof(T).Name.ToUpperInvariant(), SerializedProperties(typeof(T))
                    .Where(p => !string.IsNullOrEmpty(Convert.ToString(p.GetValue(item))))
                    .Select(p => new XAttribute(p.Name.ToUpperInvariant(), p.GetValue(item)))));
        }

        public void RemoveObjects() { objects.Clear(); }

        private static IEnumerable<PropertyInfo> SerializedProperties(Type type)
        {
            return type.GetProperties().Where(p => p.GetCustomAttribute<SerializablePropertyAttribute>() != null);
        }
    }
}
