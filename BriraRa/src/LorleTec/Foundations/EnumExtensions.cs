/*
 * Turns enum values into display text from their DescriptionAttribute, falling back to the value's
 * name.
 */
using System;
using System.ComponentModel;

namespace LorleTec.Foundations
{
    public static class EnumExtensions
    {
        public static string GetDescription(this Enum @enum)
        {
            var typeEnum = @enum.GetType();
            var memberInfo = typeEnum.GetField(@enum.ToString());
            // Values without a single named member, such as unnamed numbers or combined flags,
            // have no field, so their ToString text is returned.
            if (memberInfo == null)
            {
                return @enum.ToString();
            }
            var descAttributes = (DescriptionAttribute[])memberInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (descAttributes != null && descAttributes.Length > 0)
            {
                return descAttributes[0].Description;
            }
            return @enum.ToString();
        }

        public static string GetDescription<TEnum>(this object @object) where TEnum : struct, Enum {
            // Parses the object's text as TEnum; text that is neither a name nor a number comes
            // back unchanged.
            if (!Enum.TryParse<TEnum>(@object.ToString(), out TEnum enumValue))
                return @object.ToString();
            return GetDescription(enumValue);
        }
    }
}
