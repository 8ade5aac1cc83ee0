using System;

namespace One.Core.Data
{
    /// <summary>
    /// Marks a property as a primary key column, either on the entity itself or on the key object
    /// of a composite key. IsCompanyField marks the company column (Az).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyPropertyAttribute : DataPropertyAttribute
    {
    }
}
