using System;
using One.Common.Entities;
using One.Core.Data;

namespace BriraRa.Entities
{
	/// <summary>
	/// Contiene i dati riferiti all'azienda del database client.
	/// </summary>
	[ModelInfo("TbAziende")]
	public class TbAzienda : OneEntity
	{
		/// <summary>
		/// Single key, the company code, with no separate company field.
		/// </summary>
		[KeyProperty]
		public short Cod { get; protected set; }

		[DataProperty]
		public String Des { get; set; }

		[DataProperty]
		public Decimal PercMar { get; set; }

		public TbAzienda() {
		}

		public TbAzienda(short cod) {
			Cod = cod;
		}
	}
}
