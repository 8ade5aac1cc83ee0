/*
 * Message with the fixed key "entity::document-updated", so all instances compare equal.
 */
namespace BriraRa.Messaging
{
	public class DocumentUpdatedMessage : MessageBase
	{
		protected override string SerializeToString()
		{
			return "entity::document-updated";
		}
	}
}
