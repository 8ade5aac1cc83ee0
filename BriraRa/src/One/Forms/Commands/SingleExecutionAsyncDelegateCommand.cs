using System;
using System.Threading;
using System.Threading.Tasks;

namespace One.Forms.Commands
{
	/// <summary>
	/// Runs its delegate on a thread-pool thread, one execution at a time: a new execution cancels
	/// the running one through its CancellationTokenSource and starts when that one has ended.
	/// </summary>
	class SingleExecutionAsyncDelegateCommand<T> : AsyncCommand<T>
	{
		private readonly Action<SingleExecutionAsyncDelegateCommand<T>, T, CancellationTokenSource> action;
		private readonly Func<T, bool> canExecuteFunc;
		private readonly object lockObject = new object();
		private CancellationTokenSource currentTokenSource;
		private Task currentTask = Task.CompletedTask;

		public SingleExecutionAsyncDelegateCommand(Action<SingleExecutionAsyncDelegateCommand<T>, T, CancellationTokenSource> action, string runningMessage = null, Func<T, bool> canExecuteFunc = null)
		{
			this.action = action;
			this.runningMessage = runningMessage;
			this.canExecuteFunc = canExecuteFunc;
		}

		/// <summary>
		/// A running execution does not block a new one, which supersedes it.
		/// </summary>
		public override bool CanExecute(T parameter)
		{
			return canExecuteFunc == null || canExecuteFunc(parameter);
		}

		public override Task Execute(T parameter)
		{
			lock (lockObject)
			{
				currentTokenSource?.Cancel();
				var tokenSource = currentTokenSource = new CancellationTokenSource();
				var previous = currentTask;
				currentTask = Task.Run(async () =>
				{
					try
					{
						await previous.ContinueWith(t => { });
						tokenSource.Token.ThrowIfCancellationRequested();
						action(this, parameter, tokenSource);
					}
					finally
					{
						lock (lockObject)
						{
							if (currentTokenSource == tokenSource)
								currentTokenSource = null;
						}
						tokenSource.Dispose();
					}
				});
				return currentTask;
			}
		}
	}
}
