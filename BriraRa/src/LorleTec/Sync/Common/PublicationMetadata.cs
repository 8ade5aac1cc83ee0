namespace LorleTec.Sync.Common {
	/// <summary>
	/// Publication metadata annotations
	/// </summary>
	public abstract class PublicationMetadata {
		/// <summary>
		/// Gets the schema ver.
		/// </summary>
		/// <value>
		/// The schema ver.
		/// </value>
		public abstract int SchemaVer { get; protected set; }

		/// <summary>
		/// Only subclasses construct this, and each must implement SchemaVer.
		/// </summary>
		protected PublicationMetadata() { ;}
	}
}
