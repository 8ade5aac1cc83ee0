/*
 * A key made of company and CodArt, compared ignoring the case of CodArt and printable for
 * debugging.
 */
using System;
using One.Core.Data;

namespace BriraRa.Entities
{
	public class ProgrArtKey
	{
		public ProgrArtKey() : this(0, "") { }

		public ProgrArtKey(short az, string codArt)
		{
			Az = az;
			CodArt = codArt;
		}

		[KeyProperty(IsCompanyField = true)]
		public short Az { get; set; }

		[KeyProperty]
		public string CodArt { get; set; }

		public override bool Equals(object obj)
		{
			ProgrArtKey K = obj as ProgrArtKey;
			if (K == null)
				return false;
			return Az == K.Az && string.Compare(CodArt, K.CodArt, true) == 0;
		}

		/// <summary>
		/// Az times 397 is XORed with the case-insensitive hash of CodArt, and a null CodArt adds
		/// 0. For example, Az 1 gives 397 ^ hash(CodArt).
		/// </summary>
		public override int GetHashCode()
		{
			// The hash ignores the case of the code, matching Equals.
			return (Az.GetHashCode() * 397) ^ (CodArt == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(CodArt));
		}

		public override string ToString()
		{
			// Prints text such as "[ProgrArtKey: Az=1, CodArt=A10]". GetType returns the runtime
			// type, so a subclass prints its own name.
			return $"[{this.GetType().Name}: Az={Az}, CodArt={CodArt}]";
		}

		public static readonly ProgrArtKey Empty = new ProgrArtKey();
	}
}
