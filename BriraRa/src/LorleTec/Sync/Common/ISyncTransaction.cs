namespace LorleTec.Sync.Common
{
	public interface ISyncTransaction
	{
		/// <summary>
		/// Identifies a transaction. This id is unique and should be equal for client and server.
		/// </summary>
		string Id { get; }

		/// <summary>
		/// A direction of transaction: send/push or receive/get
		/// </summary>
		SyncTransactionDirection Direction { get; }
	}
    /// <summary>
    /// Specifies a direction of a transaction: send/push or receive/get
    /// </summary>
    public enum SyncTransactionDirection
    {
        /// <summary>
        /// Send is 0, so an uninitialized direction reads as Send.
        /// </summary>
        Send,
        Receive,
        To = Send
    }
}
