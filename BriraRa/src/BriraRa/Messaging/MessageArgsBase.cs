/*
 * Empty abstract base from which argument types such as PageOpenRequestArgs derive.
 */
namespace BriraRa.Messaging
{
	public abstract class MessageArgsBase
	{
		protected MessageArgsBase()
		{}
	}
}
