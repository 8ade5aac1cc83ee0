/*
 * Returns the text of the DescriptionAttribute on an enum value's member, or null when the value
 * has no defined member name or that member has no such attribute.
 */
using System;

namespace One.Common.Extensions
{
    public static class EnumExtensions
    {
        public static string GetDescription(this Enum value)
        {
            var type = value.GetType();
            // Enum.GetName gives null for a value that matches no declared member, such as an
            // undeclared number cast to the enum, so the lookup stops there.
            var name = Enum.GetName(type, value);

            if (name != null)
            {
                // The attribute sits on the public static field that backs the enum member, so
                // reflection reaches it by the member's name.
                var field = type.GetField(name);
                if (field != null)
                {
                    if (Attribute.GetCustomAttribute(field,typeof(System.ComponentModel.DescriptionAttribute)) is System.ComponentModel.DescriptionAttribute attr)
                    {
                        return attr.Description;
                    }
                }
			}

            // Null covers both a value with no name and a member with no DescriptionAttribute, so
            // callers cannot tell the two apart.
            return null;
        }
    }
}
