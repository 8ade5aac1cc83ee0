/*
 * Base for commands whose work is an awaited Task. The ICommand entry point checks the parameter
 * type, marks the command running, awaits the subclass's Execute and raises ExecutionCompleted on
 * success. It then clears the running state in every outcome. Cancellation ends a run silently,
 * and any other exception goes to OnExecuteException. While running, the base CanExecute returns
 * false.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using One.Core;
using One.Core.Services;
using Xamarin.Forms;

namespace One.Forms.Commands
{
	/// <summary>
	/// The form of AsyncCommand whose execution returns no result: the same running state and error
	/// handling.
	/// </summary>
	abstract class AsyncCommand<T> : IAsyncCommand, IDelegateCommand, ICommand
	{
		private bool isRunning;

		/// <summary>
		/// The message IsRunningChanged carries when a run starts.
		/// </summary>
		protected string runningMessage;

		public event EventHandler CanExecuteChanged;
		public event EventHandler<MessageEventArgs> IsRunningChanged;
		public event EventHandler<ExecutionCompletedEventArgs> ExecutionCompleted;

		public virtual bool IsRunning => isRunning;

		public abstract Task Execute(T parameter);

		public virtual bool CanExecute(T parameter) => !isRunning;

		bool ICommand.CanExecute(object parameter) => CanExecute(parameter == null ? default : (T)parameter);

		async void ICommand.Execute(object parameter)
		{
			// A parameter of the wrong type throws before the running state is set, so no run
			// starts; a null parameter becomes default(T).
			if (parameter != null && !typeof(T).IsAssignableFrom(parameter.GetType()))
				throw new ArgumentException(string.Format("Parameter type not supported {0}, expected {1}", parameter.GetType().FullName, typeof(T).FullName));
			SetIsRunning(true, runningMessage);
			try
			{
				await Execute(parameter == null ? default : (T)parameter);
				ExecutionCompleted?.Invoke(this, new ExecutionCompletedEventArgs(parameter));
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				// Errors are shown through the registered IMessageService; with none registered,
				// the error is dropped.
				OnExecuteException(ex);
			}
			finally
			{
				SetIsRunning(false);
			}
		}

		protected virtual void SetIsRunning(bool newValue, string message = null)
		{
			// Events fire only on a real change, so a second SetIsRunning(false) notifies nothing.
			if (isRunning != newValue)
			{
				isRunning = newValue;
				CanExecuteChanged?.Invoke(this, EventArgs.Empty);
				IsRunningChanged?.Invoke(this, new MessageEventArgs(message));
			}
		}

		protected virtual void OnExecuteException(Exception ex)
		{
			DependencyService.Get<IMessageService>()?.Error(this, new ErrorMessage(ex));
		}

		public void NotifyCanExecuteChanged()
		{
			CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Runs action on the main thread; the task ends with it, or fails with its error.
		/// </summary>
		protected static Task OnMainThread(Func<Task> action)
		{
			// The returned task ends when the awaited action ends on the main thread, not when
			// InvokeOnMainThread returns.
			var tsc = new TaskCompletionSource<bool>();
			OneApp.Current.InvokeOnMainThread(async () =>
			{
				try
				{
					await action();
					tsc.SetResult(true);
				}
				catch (Exception e)
				{
					tsc.SetException(e);
				}
			});
			return tsc.Task;
		}
	}
}
