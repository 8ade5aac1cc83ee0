/*
 * Describes a storable lot entity with a description, two dates and an alternative code. It is
 * identified by a key of company, CodArt and Cod. Equality and hashing of the entity go through
 * the key, which ignores case in both codes, while ordering uses only Cod.
 */
using System;
using One.Common.Entities;
using One.Core.Data;

namespace BriraRa.Entities
{
	#region entity
	[ModelInfo("ArticoliLotti")]
	public class ArticoloLotto : OneEntity, IComparable<ArticoloLotto>
	{
		public ArticoloLotto() : this(new ArticoloLottoKey())
		{
		}

		public ArticoloLotto(ArticoloLottoKey key)
		{
			Key = key;
		}

		public int CompareTo(ArticoloLotto other)
		{
			// A null other sorts before this lot.
			if (other == null)
				return 1;
			// Only Cod is compared, ignoring case, so two lots of different articles with the same
			// Cod give 0 here even though Equals treats them as different.
			return string.Compare(Key.Cod, other.Key.Cod, true);
		}

		[CompositeKeyProperty]
		public ArticoloLottoKey Key { get; protected set; }

		[DataProperty]
		public string Des { get; set; }

		[DataProperty]
		public DateTime DataPrep { get; set; }

		[DataProperty]
		public DateTime DataScad { get; set; }

		[DataProperty]
		public string CodAlt { get; set; }

		public override string ToString()
		{
			return $"{Des} ({Key.Cod})";
		}

		public override bool Equals(object obj)
		{
			ArticoloLotto other = obj as ArticoloLotto;

			if (other is null)
				return false;

			return Key.Equals(other.Key);
		}

		public override int GetHashCode()
		{
			return Key.GetHashCode();
		}
	}
	#endregion entity

	#region key
	public class ArticoloLottoKey
	{
		[KeyProperty(IsCompanyField = true)]
		public short Az { get; set; }

		[KeyProperty]
		public string CodArt { get; set; }

		[KeyProperty]
		public string Cod { get; set; }

		public ArticoloLottoKey()
		{
		}

		public ArticoloLottoKey(short az, string codArt, string cod)
		{
			Az = az;
			CodArt = codArt;
			Cod = cod;
		}

		public override bool Equals(object obj)
		{
			ArticoloLottoKey K = obj as ArticoloLottoKey;
			if (K == null)
				return false;
			// Az must match exactly, and both codes are compared with the case-insensitive,
			// current-culture string.Compare, the same rule the hash uses.
			return Az == K.Az && string.Compare(CodArt, K.CodArt, true) == 0 && string.Compare(Cod, K.Cod, true) == 0;
		}

		public override int GetHashCode()
		{
			// The hash ignores case in the codes, matching Equals.
			return StringComparer.CurrentCultureIgnoreCase.GetHashCode($"{Az}-{CodArt}-{Cod}");
		}
	}
	#endregion key
}
