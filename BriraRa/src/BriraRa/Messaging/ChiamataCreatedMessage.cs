/*
 * Message with the fixed key "entity::chiamata-created", so all instances compare equal.
 */
namespace BriraRa.Messaging
{
	public class ChiamataCreatedMessage : MessageBase
	{
		protected override string SerializeToString()
		{
			return "entity::chiamata-created";
		}
	}
}
