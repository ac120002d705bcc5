/*
 * Describes a single-value extended property and turns it into the id text and the filter clauses
 * used to query items by it.
 */
using System;

namespace Belveza.Azure.Graph
{
    /// <summary>
    /// Legacy extended property
    /// </summary>
    public class LegacyExtendedProperty
    {
        /// <summary>
        /// ID
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Type
        /// </summary>
        public ExtendedPropertyType ExtendedPropertyType { get; set; } = ExtendedPropertyType.String; // Seems to be the only type in use.

        /// <summary>
        /// Value
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Builds "String {Id}" and appends " Name {Name}" when a name is set; for example Id "x"
        /// and Name "Tag" give "String x Name Tag". The type's enum member name is written as text.
        /// </summary>
        public string GetGraphId()
        {
            string result = $"{this.ExtendedPropertyType} {Id}";
            if (!string.IsNullOrEmpty(Name)) result += " Name " + Name;
            return result;
        }

        public string AsNullFilter()
        {
            // Filter clause that matches items whose property with this id has a null value.
            return $"singleValueExtendedProperties/any(ep: ep/id eq '{GetGraphId()}' and ep/value eq null)";
        }

        public string AsNotNullFilter()
        {
            // Same clause with ne, matching items where the property has a value.
            return $"singleValueExtendedProperties/any(ep: ep/id eq '{GetGraphId()}' and ep/value ne null)";
        }

        /// <summary>
        /// To string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns object's default text, the type's full name, not the id.
            return base.ToString();
        }

    }
}
