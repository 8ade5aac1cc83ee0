/*
 * Message with the fixed key "entity::document-deleted", so all instances compare equal.
 */
namespace BriraRa.Messaging
{
	public class DocumentDeletedMessage : MessageBase
	{
		protected override string SerializeToString()
		{
			return "entity::document-deleted";
		}
	}
}
