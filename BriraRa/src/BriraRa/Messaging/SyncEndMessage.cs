/*
 * Message with the fixed key "sync::end"; every instance equals every other.
 */
namespace BriraRa.Messaging
{
	public class SyncEndMessage : MessageBase
	{
		protected override string SerializeToString()
		{
			return "sync::end";
		}
	}
}
