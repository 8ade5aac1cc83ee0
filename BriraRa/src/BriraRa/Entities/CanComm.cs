/*
 * Defines a storable entity with a description and an order number, keyed by company and code
 * through a shared composite key base.
 */
using System;
using One.Common.Entities;
using One.Core.Data;
using BriraRa.Repositories;

namespace BriraRa.Entities
{
	[ModelInfo]
	public class CanComm : OneEntity
	{
		public CanComm() : this(new CanCommKey())
		{
		}

		public CanComm(CanCommKey key)
		{
			Key = key;
		}

		[CompositeKeyProperty]
		public CanCommKey Key { get; protected set; }

		[DataProperty]
		public string Des { get; set; }

		[DataProperty]
		public int Ord { get; set; }

		public override string ToString()
		{
			return $"{Des} ({Key.Cod})";
		}

		public override bool Equals(object obj)
		{
			CanComm other = obj as CanComm;

			if (other is null)
				return false;

			// Two instances are equal when their keys are equal, whatever their description or
			// order.
			return Key.Equals(other.Key);
		}

		public override int GetHashCode()
		{
			return Key.GetHashCode();
		}
	}

	public class CanCommKey : CompositeKeyAzCodAsString
	{
		/// <summary>
		/// The default key has company 0 and an empty code.
		/// </summary>
		public CanCommKey() : this(0, "")
		{
		}

		public CanCommKey(short az, string cod) : base(az, cod)
		{
		}
	}
}
