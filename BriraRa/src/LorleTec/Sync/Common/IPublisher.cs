namespace LorleTec.Sync.Common
{
	/// <summary>
	/// Implementers must tolerate CreateNameResolver returning null, which per its own contract
	/// means multi-role synchronization is off.
	/// </summary>
	public interface IPublisher
	{
		/// <summary>
		/// Creates a new instance of a publication name resolver that can derive different
		/// file and folder names for various synch entities, so that they can be distributed
		/// and sent in separate packages. Used in multi-role environments.
		/// </summary>
		/// <returns>A new instance of 'NameResolver' class if 'multi-role' synchronization logic is 
		/// enabled for the system; otherwise it returns null.</returns>
		NamesResolverBase CreateNameResolver();

		/// <summary>
		/// Creates a new instance of publication metadata.
		/// </summary>
		PublicationMetadata CreatePublicationMetadata();

		/// <summary>
		/// Identifies the source and target of synchronization for the specified session, 
		/// getting additional filter information, if necessary.
		/// </summary>
		/// <param name="session">Current synchronization session.</param>
		void ValidateSession(SyncSessionBase session);
	}
}
