/*
 * Lets a page run a one-time initializer, synchronous or asynchronous, the first time it appears.
 * Registrations live in static dictionaries keyed by weak references, so the registry does not
 * keep pages alive. The Appearing handler unsubscribes itself, finds the page's key, removes it
 * and runs the action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace One.Forms
{
	public static class PageExtension
	{
		static readonly Dictionary<WeakReference<Page>, Func<Page, Task>> asyncInitializers = new Dictionary<WeakReference<Page>, Func<Page, Task>>();
		static readonly Dictionary<WeakReference<Page>, Action<Page>> syncInitializers = new Dictionary<WeakReference<Page>, Action<Page>>();

		public static void OnFirstAppearing(this Page page, Func<Page, Task> action)
		{
			// Forcing a collection first lets the sweep below find and drop entries whose pages
			// have already been collected.
			GC.Collect();
			GC.WaitForPendingFinalizers();

			foreach (var item in asyncInitializers.Keys.Where(item => !item.TryGetTarget(out Page outItem)).ToList())
			{
				asyncInitializers.Remove(item);
			}

			asyncInitializers.Add(new WeakReference<Page>(page), action);

			page.Appearing += Page_ASync_Appearing;
		}

		public static void OnFirstAppearing(this Page page, Action<Page> action)
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();

			foreach (var item in syncInitializers.Keys.Where(item => !item.TryGetTarget(out Page outItem)).ToList())
			{
				syncInitializers.Remove(item);
			}

			syncInitializers.Add(new WeakReference<Page>(page), action);

			page.Appearing += Page_Sync_Appearing;
		}

		private static async void Page_ASync_Appearing(object sender, EventArgs e)
		{
			var targetPage = (Page)sender;
			targetPage.Appearing -= Page_ASync_Appearing;

			// WeakReference keys compare by reference, so the key must be found by scanning for
			// the one whose target is this page.
			var weakRef = GetPage(asyncInitializers.Keys, targetPage);
			if (asyncInitializers.TryGetValue(weakRef, out Func<Page, Task> act))
			{
				// The entry is dropped before the action runs; together with the unsubscribe
				// above, this keeps the initializer from running a second time.
				asyncInitializers.Remove(weakRef);
				await act(targetPage);
			}
		}

		private static void Page_Sync_Appearing(object sender, EventArgs e)
		{
			var targetPage = (Page)sender;
			targetPage.Appearing -= Page_Sync_Appearing;

			var weakRef = GetPage(syncInitializers.Keys, targetPage);
			if (syncInitializers.TryGetValue(weakRef, out Action<Page> act))
			{
				syncInitializers.Remove(weakRef);
				act(targetPage);
			}
		}

		private static WeakReference<Page> GetPage(IEnumerable<WeakReference<Page>> weakRefs, Page targetPage) {
			WeakReference<Page> selectedInitializers = null;
			foreach (var key in weakRefs) {
				if(key.TryGetTarget(out Page gotPage) && targetPage == gotPage) {
					selectedInitializers = key;
					break;
				}
			}

			return selectedInitializers;
		}
	}
}
