using System;

namespace LorleTec.Sync.Common {
	/// <summary>
	/// An EventLogMessage instance represents a message in EventLog table on SQLite database
	/// </summary>
	public class EventLogMessage {
		/// <summary>
		/// Gets or sets the data ora message.
		/// </summary>
		/// <value>
		/// The data ora message.
		/// </value>
		public DateTime DataOraMessage { get; set; }

		/// <summary>
		/// Gets or sets the cod.
		/// </summary>
		/// <value>
		/// The cod.
		/// </value>
		public string Cod { get; set; }

		/// <summary>
		/// Gets or sets the nr evento.
		/// </summary>
		/// <value>
		/// The nr evento.
		/// </value>
		public long NrEvento { get; set; }

		/// <summary>
		/// Gets or sets the sync dis.
		/// </summary>
		/// <value>
		/// The sync dis.
		/// </value>
		public bool SyncDis { get; set; }

		/// <summary>
		/// Gets or sets the part id.
		/// </summary>
		/// <value>
		/// The part id.
		/// </value>
		public string PartId { get; set; }

		/// <summary>
		/// Gets or sets the prov.
		/// </summary>
		/// <value>
		/// The prov.
		/// </value>
		public string Prov { get; set; }

		/// <summary>
		/// Gets or sets the classe.
		/// </summary>
		/// <value>
		/// The classe.
		/// </value>
		public string Classe { get; set; }

		/// <summary>
		/// Gets or sets the categoria.
		/// </summary>
		/// <value>
		/// The categoria.
		/// </value>
		public string Categoria { get; set; }

		/// <summary>
		/// Gets or sets the messaggio.
		/// </summary>
		/// <value>
		/// The messaggio.
		/// </value>
		public string Messaggio { get; set; }

		/// <summary>
		/// Gets or sets the dettaglio.
		/// </summary>
		/// <value>
		/// The dettaglio.
		/// </value>
		public string Dettaglio { get; set; }

		/// <summary>
		/// Gets or sets the vers.
		/// </summary>
		/// <value>
		/// The vers.
		/// </value>
		public byte Vers { get; set; }

		/// <summary>
		/// Gets or sets the dati.
		/// </summary>
		/// <value>
		/// The dati.
		/// </value>
		public string Dati { get; set; }

		/// <summary>
		/// SyncDis is already false by default for bool, so this only makes the starting state
		/// visible. The other properties keep their defaults: null strings, zero numbers, and
		/// DateTime.MinValue for DataOraMessage.
		/// </summary>
		public EventLogMessage() {
			SyncDis = false;
		}
    }
}
