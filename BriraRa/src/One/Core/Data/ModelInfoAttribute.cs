using System;

namespace One.Core.Data
{
    /// <summary>
    /// Names the table an entity maps to. Without a name, or without the attribute, the table
    /// takes the class name. Derived entities inherit the table of their base.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ModelInfoAttribute : Attribute
    {
        public string TableName { get; set; }

        public ModelInfoAttribute() { }

        public ModelInfoAttribute(string tableName)
        {
            TableName = tableName;
        }
    }
}
