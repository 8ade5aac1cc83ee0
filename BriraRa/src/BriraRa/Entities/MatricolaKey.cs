/*
 * Identifies a record by company and CodMatr, with equality and hashing that both ignore the case
 * of CodMatr.
 */
using One.Core.Data;

namespace BriraRa.Entities
{
	public class MatricolaKey
	{
		[KeyProperty(IsCompanyField = true)]
		public short Az { get; set; }

		[KeyProperty]
		public string CodMatr { get; set; }

		public MatricolaKey() : this(0, "") { }

		public MatricolaKey(short az, string codMatr)
		{
			Az = az;
			CodMatr = codMatr;
		}

		public override bool Equals(object obj)
		{
			MatricolaKey K = obj as MatricolaKey;
			if (K == null)
				return false;
			// string.Compare with ignoreCase set to true uses the current culture, the same rule
			// as the hash below.
			return Az == K.Az && string.Compare(CodMatr, K.CodMatr, true) == 0;
		}

		public override int GetHashCode()
		{
			// The hash ignores case, like Equals.
			return System.StringComparer.CurrentCultureIgnoreCase.GetHashCode($"{Az}-{CodMatr}");
		}
	}
}
