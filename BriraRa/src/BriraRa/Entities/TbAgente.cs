/*
 * Holds an agent record: name, user name, privilege flags, warehouse codes, document settings and
 * password, keyed by company and a string code. The allowed document types and price lists are
 * stored as comma-separated private strings and exposed as arrays. IsTipoDocAllowed checks a
 * document type against the first of these lists. Equality and hashing rest only on the key.
 */
using System;
using One.Common.Entities;
using One.Core.Data;

namespace BriraRa.Entities
{
	[ModelInfo("TbAgenti")]
	public class TbAgente : OneEntity
	{
		[CompositeKeyProperty]
		public TbAgenteKey Key { get; protected set; }
		[DataProperty] public string Des { get; set; }
		[DataProperty] public string UserName { get; set; }
		[DataProperty] public string PropSerie { get; set; }
		[DataProperty(FromSchemaVersion = 20)] public string PropSerie2 { get; set; }
		[DataProperty] public string PropCodCatal { get; set; }
		[DataProperty] public Byte PrivPag { get; set; }
		[DataProperty] public Byte PrivPorto { get; set; }
		[DataProperty] public Byte PrivVett { get; set; }
		[DataProperty] public Byte PrivDest { get; set; }
		[DataProperty] public Byte PrivAge { get; set; }
		[DataProperty] public Byte PrivList { get; set; }
		[DataProperty] public Byte PrivSped { get; set; }
		[DataProperty] public Byte PrivCauTra { get; set; }
		[DataProperty] public Byte PrivPrz { get; set; }
		[DataProperty] public Byte PrivSco { get; set; }
		[DataProperty] public Byte PrivIva { get; set; }
		[DataProperty] public Byte PrivCauMag { get; set; }
		[DataProperty] public Byte PrivMag { get; set; }
		[DataProperty] public Byte PrivOmag { get; set; }
		[DataProperty] public Byte PrivGeAnagra { get; set; }
		[DataProperty(FromSchemaVersion = 2)] public Byte PrivGeCont { get; set; }
		[DataProperty(FromSchemaVersion = 4)] public Byte PrivGeAtt { get; set; }
		[DataProperty] public Byte PrivGeArticoli { get; set; }
		[DataProperty] public Byte PrivGeSca { get; set; }
		[DataProperty] public Byte PrivVisSca { get; set; }
		[DataProperty] public Byte PrivDoc { get; set; }
		[DataProperty(FromSchemaVersion = 4)] public Byte PrivDesArt { get; set; }
		[DataProperty] public Int32 CodMag { get; set; }
		[DataProperty(FromSchemaVersion = 25)] public int CodMagInvend { get; set; }
		[DataProperty] public Int16 GiorniDoc { get; set; }
		[DataProperty] public string CodClsArt { get; set; }
		[DataProperty] public string CodClsDocPro { get; set; }
		/// <summary>
		/// Mapped to the PrivTipiDoc column but kept private; callers read the split array of the
		/// same name.
		/// </summary>
		[DataProperty("PrivTipiDoc")]
		string privTipiDoc { get; set; }
		[DataProperty] public string Password { get; set; }
		[DataProperty] public DateTime DataFineTurno { get; set; }
		[DataProperty(FromSchemaVersion = 1)] public int IdUltTurno { get; set; }
		[DataProperty(FromSchemaVersion = 9)] public byte PrivChiam { get; set; }
		[DataProperty("PrivTbListini", FromSchemaVersion = 26)]
		string privTbListini { get; set; }
		[DataProperty(FromSchemaVersion = 26)] public byte PrivModAnagra { get; set; }

		/// <summary>
		/// Both lists are split again on every access. Null gives an empty array and empty entries
		/// are dropped, so "A,,B," gives ["A", "B"].
		/// </summary>
		public string[] PrivTipiDoc => (privTipiDoc ?? "").Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
		public string[] PrivTbListini => (privTbListini ?? "").Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

		public TbAgente()
			: this(new TbAgenteKey()) {
		}

		public TbAgente(TbAgenteKey key) {
			Key = key;
		}

		public static int GetCodMag(String cod)
		{
			return Application.Current.CurrentProfile.TbAgente.CodMag;
		}

		public override String ToString()
		{
			// Shows the description and then the code in brackets, as "Des (Cod)".
			return String.Format("{0} ({1})", Des, Key.Cod);
		}

		public override bool Equals(Object obj)
		{
			TbAgente tbAgenteToCompare = obj as TbAgente;
			if (tbAgenteToCompare == null)
			{
				return false;
			}

			return this.Key.Equals(tbAgenteToCompare.Key);
		}

		public override int GetHashCode()
		{
			return Key.GetHashCode();
		}

		/// <summary>
		/// An empty list means every type is allowed. Otherwise the code must match an entry,
		/// ignoring case, so "ft" passes for "FT,DDT". A null code passes only when the list is
		/// empty.
		/// </summary>
		public bool IsTipoDocAllowed(string codTipoDoc)
		{
			if(this.PrivTipiDoc == null || this.PrivTipiDoc.Length == 0)
			{
				return true;
			}
			else
			{
				foreach(var cod in this.PrivTipiDoc)
				{
					if(string.Compare(cod, codTipoDoc, true) == 0)
					{
						return true;
					}
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Company number and string code go straight to CompositeKeyAzCodAsString; the default key is
	/// company 0 with an empty code.
	/// </summary>
	public class TbAgenteKey : CompositeKeyAzCodAsString
	{
		public TbAgenteKey()
			: this(0, "") {
		}

		public TbAgenteKey(Int16 az, String cod)
			: base(az, cod) {

		}
	}
}
