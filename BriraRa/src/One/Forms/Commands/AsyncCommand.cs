/*
 * Wraps an asynchronous operation as an ICommand for Xamarin.Forms bindings, and tracks whether a
 * run is in progress so the command disables itself while busy. The untyped ICommand.Execute
 * checks the parameter type, asks the optional OnQueryExecute hook for approval, sets the running
 * flag and awaits the typed Execute. It then reports completion, cancellation or failure through
 * events or the message service. Each change of the flag raises CanExecuteChanged and then
 * IsRunningChanged, and a finally block clears the flag so a failed run still re-enables the
 * command.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using One.Core.Services;
using Xamarin.Forms;
using One.Core;

namespace One.Forms.Commands
{
	abstract class AsyncCommand<T, TResult> : IAsyncCommand, IDelegateCommand, ICommand
	{
		/// <summary>
		/// Changed only through SetIsRunning, so the two change events stay in step with it.
		/// </summary>
		private bool isRunning;

		public event EventHandler CanExecuteChanged;
		public event EventHandler<MessageEventArgs> IsRunningChanged;
		public event EventHandler<ErrorEventArgs> Canceled;
		public event EventHandler<ExecutionCompletedEventArgs> ExecutionCompleted;

		public virtual bool IsRunning => isRunning;

		public Func<IAsyncCommand, T, Task<bool>> OnQueryExecute { get; set; }

		public abstract Task<TResult> Execute(T parameter);

		public virtual bool CanExecute(T parameter) => !isRunning;

		bool ICommand.CanExecute(object parameter) => CanExecute((T)parameter);

		async void ICommand.Execute(object parameter)
		{
			var canExecute = true;
			// A null parameter skips this check; any other parameter must be a T or a type derived
			// from it.
			if (parameter != null && !typeof(T).IsAssignableFrom(parameter.GetType()))
				throw new ArgumentException(string.Format("Parameter type not supported {0}, expected {1}", parameter.GetType().FullName, typeof(T).FullName));
			if (OnQueryExecute != null)
				canExecute = await OnQueryExecute(this, (T)parameter);
			if (canExecute)
			{
				SetIsRunning(true);
				try
				{
					await Execute((T)parameter);
					ExecutionCompleted?.Invoke(this, new ExecutionCompletedEventArgs(parameter));
				}
				catch (System.Threading.Tasks.TaskCanceledException ex)
				{
					// TaskCanceledException derives from OperationCanceledException, so both catch
					// clauses raise the Canceled event instead of going to the error handler.
					OnOperationCanceled(ex);
				}
				catch (OperationCanceledException ex)
				{
					OnOperationCanceled(ex);
				}
				catch (Exception ex)
				{
					OnExecuteException(ex);
				}
				finally
				{
					SetIsRunning(false);
				}
			}
		}

		protected virtual void SetIsRunning(bool newValue, string message = null)
		{
			if (isRunning != newValue)
			{
				isRunning = newValue;
				OnCanExecuteChanged();
				OnIsRunningChanged(message);
			}
		}

		protected virtual void OnExecuteException(Exception ex)
		{
			DependencyService.Get<IMessageService>()?.Error(this, new ErrorMessage(ex));
		}

		protected virtual void OnCanExecuteChanged()
		{
			CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}

		protected void OnIsRunningChanged(string message)
		{
			OnIsRunningChanged(new MessageEventArgs(message));
		}

		protected virtual void OnIsRunningChanged(MessageEventArgs e)
		{
			IsRunningChanged?.Invoke(this, e);
		}

		protected virtual void OnOperationCanceled(Exception ex)
		{
			Canceled?.Invoke(this, new ErrorEventArgs(ex));
		}

		public void NotifyCanExecuteChanged()
		{
			OnCanExecuteChanged();
		}

		public void NotifyIsRunningChanged()
		{
			OnIsRunningChanged("");
		}
	}
}
