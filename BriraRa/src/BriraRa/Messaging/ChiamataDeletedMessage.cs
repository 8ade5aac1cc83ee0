/*
 * Message with the fixed key "entity::chiamata-deleted", so all instances compare equal.
 */
namespace BriraRa.Messaging
{
	public class ChiamataDeletedMessage : MessageBase
	{
		protected override string SerializeToString()
		{
			return "entity::chiamata-deleted";
		}
	}
}
