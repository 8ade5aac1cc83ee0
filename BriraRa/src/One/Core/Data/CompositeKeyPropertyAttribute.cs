using System;

namespace One.Core.Data
{
	/// <summary>
	/// This attribute marks a collection property as a composite key property.
	/// </summary>
	// ReSharper disable once ClassNeverInstantiated.Global
	[AttributeUsage(AttributeTargets.Property)]
	// ReSharper disable once UnusedType.Global
	public class CompositeKeyPropertyAttribute : DataPropertyAttribute
	{
		/// <summary>
		/// The composite key property is expected to hold an object whose own properties carry the
		/// primary key values, which CopyTo reads and writes through it.
		/// </summary>
		public CompositeKeyPropertyAttribute() { }
	}
}
