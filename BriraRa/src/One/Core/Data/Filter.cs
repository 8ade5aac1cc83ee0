/*
 * Plain data classes that describe a condition as a tree. And and Or nodes hold child filters, Not
 * wraps one filter, and each leaf names a property and the value to compare with or match against.
 */
using System.Collections.Generic;

namespace One.Core.Data
{
    /// <summary>
    /// A condition on the properties of an entity, turned into SQL by QueryBuilder.BuildWhere.
    /// </summary>
    public abstract class Filter
    {
    }

    public class AndFilter : Filter
    {
        /// <summary>
        /// The list is created with the filter and the property has no setter, so children are
        /// added to it rather than assigned.
        /// </summary>
        public IList<Filter> Filters { get; } = new List<Filter>();
    }

    public class OrFilter : Filter
    {
        public IList<Filter> Filters { get; } = new List<Filter>();
    }

    public class NotFilter : Filter
    {
        public Filter InnerFilter { get; set; }
    }

    public class EqualsFilter : Filter
    {
        public string PropertyName { get; set; }
        public object Value { get; set; }
    }

    public class ContainsFilter : Filter
    {
        public string PropertyName { get; set; }
        public string Value { get; set; }
    }

    public class StartsWithFilter : Filter
    {
        public string PropertyName { get; set; }
        public string Value { get; set; }
    }
}
