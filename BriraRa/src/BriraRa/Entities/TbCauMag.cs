/*
 * Describes a cause used on warehouse documents, keyed by company and a string code. It carries
 * descriptions, flags and linked cause and warehouse codes.
 */
using System;
using BriraRa;
using One.Common.Entities;
using One.Core.Data;

namespace BriraRa.Entities
{
	/// <summary>
	/// Contiene i dati delle causali dei documenti di magazzinodel database client.
	/// </summary>
	[ModelInfo]
	public class TbCauMag : OneEntity
	{
		[CompositeKeyProperty]
		public TbCauMagKey Key { get; protected set; }

		[DataProperty]
		public string Des { get; set; }

		[DataProperty]
		public string DesSint { get; set; }

		[DataProperty]
		public string Esis { get; set; }

		[DataProperty]
		public bool EsisIni { get; set; }

		[DataProperty]
		public bool Inv { get; set; }

		[DataProperty]
		public bool VisMob { get; set; }

		[DataProperty]
		public string CodCauContr { get; set; }

		[DataProperty]
		public int CodMagContr { get; set; }

		[DataProperty]
		public string ValResoCli { get; set; }

		[DataProperty(FromSchemaVersion = 24)]
		public byte TipoXE { get; set; }

		[DataProperty(FromSchemaVersion = 25)]
		public bool ResoInvend { get; set; }
		
		public TbCauMag()
			: this(new TbCauMagKey()) {
		}

		public TbCauMag(TbCauMagKey key) {
			Key = key;
		}

		public static String GetSign(String cod)
		{
			return "";
		}
	}

	/// <summary>
	/// Company number and string code go straight to CompositeKeyAzCodAsString; the default key is
	/// company 0 with an empty code.
	/// </summary>
	public class TbCauMagKey : CompositeKeyAzCodAsString
	{
		public TbCauMagKey()
			: this(0, "") {
		}

		public TbCauMagKey(short az, String cod)
			: base(az, cod) {

		}
	}
}
