using System;
using System.Threading.Tasks;
using System.Windows.Input;
using One.Core;
using One.Core.Services;
using Xamarin.Forms;

namespace One.Forms.Commands
{
	/// <summary>
	/// The form of AsyncCommand whose execution returns no result: the same running state, events
	/// and error handling.
	/// </summary>
	abstract class AsyncCommand<T> : IAsyncCommand, IDelegateCommand, ICommand
	{
		private bool isRunning;

		public event EventHandler CanExecuteChanged;
		public event EventHandler<MessageEventArgs> IsRunningChanged;
		public event EventHandler<ErrorEventArgs> Canceled;
		public event EventHandler<ExecutionCompletedEventArgs> ExecutionCompleted;

		public virtual bool IsRunning => isRunning;

		public Func<IAsyncCommand, T, Task<bool>> OnQueryExecute { get; set; }

		public abstract Task Execute(T parameter);

		public virtual bool CanExecute(T parameter) => !isRunning;

		bool ICommand.CanExecute(object parameter) => CanExecute(parameter == null ? default : (T)parameter);

		async void ICommand.Execute(object parameter)
		{
			var canExecute = true;
			if (parameter != null && !typeof(T).IsAssignableFrom(parameter.GetType()))
				throw new ArgumentException(string.Format("Parameter type not supported {0}, expected {1}", parameter.GetType().FullName, typeof(T).FullName));
			var typedParameter = parameter == null ? default : (T)parameter;
			if (OnQueryExecute != null)
				canExecute = await OnQueryExecute(this, typedParameter);
			if (canExecute)
			{
				SetIsRunning(true);
				try
				{
					await Execute(typedParameter);
					ExecutionCompleted?.Invoke(this, new ExecutionCompletedEventArgs(parameter));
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
				OnIsRunningChanged(new MessageEventArgs(message));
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
	}
}
