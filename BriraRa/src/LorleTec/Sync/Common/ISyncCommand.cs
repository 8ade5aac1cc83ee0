namespace LorleTec.Sync.Common
{
	/// <summary>
	/// The return value reports a remote completion status, not the success of this command; false
	/// does not mean failure.
	/// </summary>
	internal interface ISyncCommand
	{
		/// <summary>
		/// Executes a given task.
		/// </summary>
		/// <returns>'True' if prior to execution a remote client reported that sync
		/// session has already completed, 'False' otherwise.</returns>
		bool Execute();
	}
}
