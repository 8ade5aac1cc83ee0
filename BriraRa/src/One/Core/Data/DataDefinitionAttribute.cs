using System;

namespace One.Core.Data
{
    /// <summary>
    /// Abstract base class for all data definition attributes
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class DataDefinitionAttribute : Attribute
    {
    }
}
