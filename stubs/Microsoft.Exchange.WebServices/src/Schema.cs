/*
 * Stand-in for the Exchange Web Services managed client: property definitions, property sets,
 * extended (MAPI) properties and search filters, with only the members the Exchange engine calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class PropertyDefinitionBase { }

    public class PropertyDefinition : PropertyDefinitionBase
    {
        internal PropertyDefinition(string name) { Name = name; }
        public string Name { get; private set; }
        public override string ToString() { return Name; }
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinition TextBody = new PropertyDefinition("TextBody");
        public static readonly PropertyDefinition Attachments = new PropertyDefinition("Attachments");
        public static readonly PropertyDefinition LastModifiedTime = new PropertyDefinition("LastModifiedTime");
        public static readonly PropertyDefinition ItemClass = new PropertyDefinition("ItemClass");
    }

    public static class ContactSchema
    {
        public static readonly PropertyDefinition HasPicture = new PropertyDefinition("HasPicture");
        public static readonly PropertyDefinition Photo = new PropertyDefinition("Photo");
        public static readonly PropertyDefinition GivenName = new PropertyDefinition("GivenName");
        public static readonly PropertyDefinition MiddleName = new PropertyDefinition("MiddleName");
        public static readonly PropertyDefinition Surname = new PropertyDefinition("Surname");
        public static readonly PropertyDefinition Generation = new PropertyDefinition("Generation");
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("DisplayName");
        public static readonly PropertyDefinition CompanyName = new PropertyDefinition("CompanyName");
        public static readonly PropertyDefinition Department = new PropertyDefinition("Department");
    }

    public enum BasePropertySet { IdOnly, FirstClassProperties }

    public class PropertySet : IEnumerable<PropertyDefinitionBase>
    {
        readonly List<PropertyDefinitionBase> m_list = new List<PropertyDefinitionBase>();
        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties)
        {
            BasePropertySet = basePropertySet;
            m_list.AddRange(additionalProperties ?? new PropertyDefinitionBase[0]);
        }
        public BasePropertySet BasePropertySet { get; set; }
        public void Add(PropertyDefinitionBase property) { m_list.Add(property); }
        public IEnumerator<PropertyDefinitionBase> GetEnumerator() { return m_list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public enum MapiPropertyType { Boolean, Integer, Short, String, StringArray, SystemTime }

    public enum DefaultExtendedPropertySet { Meeting, Appointment, Common, PublicStrings, Address, InternetHeaders, CalendarAssistant, UnifiedMessaging, Task }

    /// <summary>A MAPI property by tag, or by id in a property set; definitions with the same values are equal.</summary>
    public class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        internal const string KeyPrefix = "X.";

        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType) { Tag = tag; MapiType = mapiType; }
        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, int id, MapiPropertyType mapiType) { PropertySet = propertySet; Id = id; MapiType = mapiType; }

        public int? Tag { get; private set; }
        public int? Id { get; private set; }
        public DefaultExtendedPropertySet? PropertySet { get; private set; }
        public MapiPropertyType MapiType { get; private set; }

        internal string Key
        {
            get { return KeyPrefix + (PropertySet.HasValue ? PropertySet.Value.ToString() : "Tag") + "." + (Tag ?? Id ?? 0).ToString("X4") + "." + MapiType; }
        }

        internal static ExtendedPropertyDefinition FromKey(string key)
        {
            string[] p = key.Split('.');
            int n = int.Parse(p[2], NumberStyles.HexNumber);
            var type = (MapiPropertyType)Enum.Parse(typeof(MapiPropertyType), p[3]);
            return p[1] == "Tag" ? new ExtendedPropertyDefinition(n, type)
                : new ExtendedPropertyDefinition((DefaultExtendedPropertySet)Enum.Parse(typeof(DefaultExtendedPropertySet), p[1]), n, type);
        }

        internal IEnumerable<string> Encode(object value)
        {
            switch (MapiType)
            {
                case MapiPropertyType.StringArray: return (string[])value;
                case MapiPropertyType.SystemTime: return new[] { ((DateTime)value).ToUniversalTime().ToString("o") };
                default: return new[] { Convert.ToString(value, CultureInfo.InvariantCulture) };
            }
        }

        internal object Decode(string[] values)
        {
            switch (MapiType)
            {
                case MapiPropertyType.StringArray: return values;
                case MapiPropertyType.SystemTime: return DateTime.Parse(values[0], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime();
                case MapiPropertyType.Boolean: return bool.Parse(values[0]);
                case MapiPropertyType.Short: return short.Parse(values[0], CultureInfo.InvariantCulture);
                case MapiPropertyType.Integer: return int.Parse(values[0], CultureInfo.InvariantCulture);
                default: return values[0];
            }
        }

        public static bool operator ==(ExtendedPropertyDefinition a, ExtendedPropertyDefinition b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return a.Key == b.Key;
        }
        public static bool operator !=(ExtendedPropertyDefinition a, ExtendedPropertyDefinition b) { return !(a == b); }
        public override bool Equals(object obj) { return this == obj as ExtendedPropertyDefinition; }
        public override int GetHashCode() { return Key.GetHashCode(); }
    }

    public class ExtendedProperty
    {
        internal ExtendedProperty(ExtendedPropertyDefinition definition, object value) { PropertyDefinition = definition; Value = value; }
        public ExtendedPropertyDefinition PropertyDefinition { get; private set; }
        public object Value { get; set; }
    }

    public class ExtendedPropertyCollection : IEnumerable<ExtendedProperty>
    {
        readonly List<ExtendedProperty> m_list = new List<ExtendedProperty>();
        public int Count { get { return m_list.Count; } }
        internal void Clear() { m_list.Clear(); }
        internal void Set(ExtendedPropertyDefinition definition, object value)
        {
            ExtendedProperty p = m_list.FirstOrDefault(x => x.PropertyDefinition == definition);
            if (p != null)
                p.Value = value;
            else
                m_list.Add(new ExtendedProperty(definition, value));
        }
        public IEnumerator<ExtendedProperty> GetEnumerator() { return m_list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public enum LogicalOperator { And, Or }
    public enum ContainmentMode { FullString, Prefixed, Substring }
    public enum ComparisonMode { Exact, IgnoreCase }

    public abstract class SearchFilter
    {
        internal abstract bool Matches(StoreItem item);

        public class SearchFilterCollection : SearchFilter
        {
            readonly LogicalOperator m_op;
            readonly SearchFilter[] m_filters;
            public SearchFilterCollection(LogicalOperator logicalOperator, params SearchFilter[] searchFilters) { m_op = logicalOperator; m_filters = searchFilters; }
            internal override bool Matches(StoreItem item)
            {
                return m_op == LogicalOperator.And ? m_filters.All(f => f.Matches(item)) : m_filters.Any(f => f.Matches(item));
            }
        }

        public class ContainsSubstring : SearchFilter
        {
            readonly PropertyDefinition m_property;
            readonly string m_value;
            readonly ContainmentMode m_containment;
            readonly StringComparison m_comparison;
            public ContainsSubstring(PropertyDefinitionBase propertyDefinition, string value, ContainmentMode containmentMode, ComparisonMode comparisonMode)
            {
                m_property = (PropertyDefinition)propertyDefinition;
                m_value = value;
                m_containment = containmentMode;
                m_comparison = comparisonMode == ComparisonMode.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            }
            internal override bool Matches(StoreItem item)
            {
                string s = m_property == ItemSchema.ItemClass ? item.ItemClass : item.Props.Where(p => p.Key == m_property.Name).Select(p => p.Value).FirstOrDefault();
                if (s == null)
                    return false;
                switch (m_containment)
                {
                    case ContainmentMode.FullString: return string.Equals(s, m_value, m_comparison);
                    case ContainmentMode.Prefixed: return s.StartsWith(m_value, m_comparison);
                    default: return s.IndexOf(m_value, m_comparison) >= 0;
                }
            }
        }
    }
}
