/*
 * A property attribute that names an option key and an optional default value.
 */
using System;

namespace One.Options
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionAttribute : Attribute
    {
        private object defaultValue;

        public string KeyName { get; set; }

        public object DefaultValue
        {
            get { return defaultValue; }
            set
            {
                // Setting DefaultValue, even to null, sets IsDefaultValueSpecified to true. This
                // keeps "no default given" apart from an explicit null default.
                defaultValue = value;
                this.IsDefaultValueSpecified = true;
            }
        }

        public bool IsDefaultValueSpecified { get; private set; }

        public OptionAttribute(string keyName)
        {
            this.KeyName = keyName;
            this.IsDefaultValueSpecified = false;
        }
    }
}
