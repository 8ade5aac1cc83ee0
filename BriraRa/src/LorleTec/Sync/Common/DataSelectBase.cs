/*
 * Base disposal that runs Dispose(true) at most once; the flag is set first, so repeated calls
 * return.
 */
namespace LorleTec.Sync.Common
{
	public abstract class DataSelectBase : System.IDisposable
	{
		protected bool disposed = false;
		
		public void Dispose()
		{
			if (disposed)
				return;
				
			disposed = true;
			
			Dispose(true);
		}

		protected virtual void Dispose (bool disposing)
		{
		}
		
		protected virtual void CompleteDispose()
		{
		}
	}
}
