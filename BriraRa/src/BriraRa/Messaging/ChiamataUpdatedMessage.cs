/*
 * Message with the fixed key "entity::chiamata-updated", so all instances compare equal.
 */
namespace BriraRa.Messaging
{
	public class ChiamataUpdatedMessage : MessageBase
	{
		protected override string SerializeToString()
		{
			return "entity::chiamata-updated";
		}
	}
}
