/*
 * Message with the fixed key "sync::start"; every instance equals every other.
 */
namespace BriraRa.Messaging
{
	public class SyncStartMessage : MessageBase
	{
		protected override string SerializeToString()
		{
			return "sync::start";
		}
	}
}
