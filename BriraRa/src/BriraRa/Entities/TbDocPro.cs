/*
 * Describes a document type, keyed by company and a string code, together with the cause,
 * warehouse and registry codes it uses. Equality and hashing rest only on the key, so two
 * instances loaded separately with the same key compare equal.
 */
using System;
using One.Common.Entities;
using One.Core.Data;

namespace BriraRa.Entities
{
	/// <summary>
	/// Contiene i dati riferiti ai tipi documento del database client.
	/// </summary>
	[ModelInfo]
	public class TbDocPro : OneEntity
	{
		[CompositeKeyProperty]
		public TbDocProKey Key { get; protected set; }

		[DataProperty]
		public string Des { get; set; }

		[DataProperty]
		public string DocTipo { get; set; }

		[DataProperty]
		public string CodCau { get; set; }

		[DataProperty]
		public string CodCauTra { get; set; }

		[DataProperty]
		public Int32 CodMag { get; set; }

		[DataProperty]
		public Int32 CodMagContr { get; set; }

		[DataProperty]
		public string AnaTipo { get; set; }

		[DataProperty]
		public int AnaCod { get; set; }

		[DataProperty(FromSchemaVersion = 18)]
		public string CodCol { get; set; }

		public TbDocPro()
			: this(new TbDocProKey()) {
		}

		public TbDocPro(TbDocProKey key) {
			Key = key;
		}

		/// <summary>
		/// Shows only the description, and a null Des formats as an empty string.
		/// </summary>
		public override String ToString()
		{
			return String.Format("{0}", Des);
		}

		/// <summary>
		/// Other fields are ignored, and GetHashCode follows the key as well, so equal objects
		/// always hash alike.
		/// </summary>
		public override bool Equals(Object obj)
		{
			TbDocPro tbDocProToCompare = obj as TbDocPro;
			if (tbDocProToCompare == null)
			{
				return false;
			}

			return this.Key.Equals(tbDocProToCompare.Key);
		}

		public override int GetHashCode()
		{
			return Key.GetHashCode();
		}
	}

	/// <summary>
	/// Company number and string code go straight to CompositeKeyAzCodAsString; the default key is
	/// company 0 with an empty code.
	/// </summary>
	public class TbDocProKey : CompositeKeyAzCodAsString
	{
		public TbDocProKey()
			: this(0, "") {
		}

		public TbDocProKey(short az, String cod)
			: base(az, cod) {

		}
	}
}
