/*
 * Carries the Xamarin.Forms page to open and whether it should be shown modally.
 */
using Xamarin.Forms;

namespace BriraRa.Messaging
{
	public class PageOpenRequestArgs : MessageArgsBase
	{
		public PageOpenRequestArgs(Page page)
		{
			Page = page;
		}

		public Page Page { get; }
		public bool Modal { get; set; }
	}
}
