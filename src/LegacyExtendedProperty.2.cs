using System;

namespace Belveza.Azure.Graph
{
    public class LegacyExtendedProperty
    {

        public string Id { get; set; }
        public string Name { get; set; }

        public ExtendedPropertyType ExtendedPropertyType { get; set; } = ExtendedPropertyType.String;
        public object Value { get; set; }
        public string GetGraphId()
        {
            var graphId = $"{ExtendedPropertyType} {Id}";
            if (!string.IsNullOrEmpty(Name))
                graphId += $" Name {Name}";
            return graphId;

        }

        public string AsNullFilter()
        {
            var graphId = GetGraphId();
            var nullFilter = $"singleValueExtendedProperties/any(ep: ep/id eq '{graphId}' and ep/value eq null)";
            return nullFilter;
        }

        public string AsNotNullFilter()
        {
            var graphId = GetGraphId();
            var notNullFilter = $"singleValueExtendedProperties/any(ep: ep/id eq '{graphId}' and ep/value ne null)";
            return notNullFilter;
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
