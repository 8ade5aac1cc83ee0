using System;
using System.Collections.Generic;
using LorleTec.Foundations;

namespace LorleTec.Core.Utils
{
	/// <summary>
	/// A value with the description shown for it in a picker.
	/// </summary>
	public interface ILookupItem
	{
		object Value { get; }
		string Description { get; }
	}

	public class LookupItem : ILookupItem
	{
		public LookupItem(object value, string description)
		{
			Value = value;
			Description = description;
		}

		public object Value { get; private set; }

		/// <summary>
		/// The value, under the name the pickers of codes use.
		/// </summary>
		public object Id => Value;

		public string Description { get; private set; }

		/// <summary>
		/// One item for each member of the enum, in declaration order: the value converted to T
		/// and the member's description.
		/// </summary>
		public static List<ILookupItem> NewListFromEnum<T>(Type enumType)
		{
			var list = new List<ILookupItem>();
			foreach (Enum value in Enum.GetValues(enumType))
				list.Add(new LookupItem((T)Convert.ChangeType(value, typeof(T)), ExtractDescriptionFromEnum(enumType, value)));
			return list;
		}

		/// <summary>
		/// The Description attribute of the member, else its name; a value with no member gives
		/// its number.
		/// </summary>
		public static string ExtractDescriptionFromEnum(Type enumType, Enum value)
		{
			return Enum.IsDefined(enumType, value) ? value.GetDescription() : value.ToString();
		}
	}
}
