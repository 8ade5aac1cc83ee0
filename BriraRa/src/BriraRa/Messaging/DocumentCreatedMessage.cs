/*
 * Message with the fixed key "entity::document-created", so all instances compare equal.
 */
namespace BriraRa.Messaging
{
	public class DocumentCreatedMessage : MessageBase
	{
		protected override string SerializeToString()
		{
			return "entity::document-created";
		}
	}
}
