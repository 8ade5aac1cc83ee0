/*
 * Message with the fixed key "app::page-open-request"; every instance equals every other.
 */
namespace BriraRa.Messaging
{
	public class PageOpenRequestMessage : MessageBase
	{
		protected override string SerializeToString()
		{
			return "app::page-open-request";
		}
	}
}
