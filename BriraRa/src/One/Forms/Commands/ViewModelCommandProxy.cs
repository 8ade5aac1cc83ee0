/*
 * Wraps any ICommand as an IDelegateCommand and ties an async command's running state to a view
 * model's busy state. The constructor subscribes to the command's CanExecuteChanged and, for an
 * IAsyncCommand, to IsRunningChanged. CanExecuteChanged is raised again with the proxy as sender.
 * When running starts, one BeginOperation is opened, and it is disposed when running stops.
 * Dispose undoes the subscriptions, ends any open operation and drops both references, after which
 * CanExecute answers false and Execute does nothing.
 */
using System;
using System.Windows.Input;
using One.Core;
using One.ViewModels;

namespace One.Forms.Commands
{
	/// <summary>
	/// Binds a command to a view model: while the command runs the view model is busy, with the
	/// command's running message (or the proxy's) as its busy text. Dispose detaches the command.
	/// </summary>
	public class ViewModelCommandProxy : IDelegateCommand, IDisposable
	{
		private ViewModel viewModel;
		private readonly string runningMessage;
		/// <summary>
		/// The busy operation now open on the view model. There is at most one at a time, and it is
		/// null while the command is not running or when no view model was given.
		/// </summary>
		private IDisposable operation;

		public event EventHandler CanExecuteChanged;

		public ICommand Command { get; private set; }

		public ViewModelCommandProxy(ViewModel viewModel, ICommand command, string runningMessage = null)
		{
			this.viewModel = viewModel;
			this.runningMessage = runningMessage;
			Command = command ?? throw new ArgumentNullException(nameof(command));
			Command.CanExecuteChanged += Command_CanExecuteChanged;
			if (Command is IAsyncCommand asyncCommand)
				asyncCommand.IsRunningChanged += Command_IsRunningChanged;
		}

		public bool CanExecute(object parameter) => Command?.CanExecute(parameter) ?? false;

		public void Execute(object parameter) => Command?.Execute(parameter);

		/// <summary>
		/// A delegate command raises its own event, which reaches listeners through
		/// Command_CanExecuteChanged. For any other command the proxy raises the event itself.
		/// </summary>
		public void NotifyCanExecuteChanged()
		{
			if (Command is IDelegateCommand delegateCommand)
				delegateCommand.NotifyCanExecuteChanged();
			else
				CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}

		private void Command_CanExecuteChanged(object sender, EventArgs e)
		{
			CanExecuteChanged?.Invoke(this, e);
		}

		private void Command_IsRunningChanged(object sender, MessageEventArgs e)
		{
			lock (this)
			{
				if (((IAsyncCommand)sender).IsRunning)
				{
					// The null check keeps a repeated running notification from opening a second
					// operation. The event's message wins over the one given to the constructor.
					if (operation == null && viewModel != null)
						operation = viewModel.BeginOperation(e?.Message ?? runningMessage);
				}
				else
				{
					operation?.Dispose();
					operation = null;
				}
			}
		}

		public void Dispose()
		{
			// A second Dispose finds Command null and returns.
			if (Command == null)
				return;
			Command.CanExecuteChanged -= Command_CanExecuteChanged;
			if (Command is IAsyncCommand asyncCommand)
				asyncCommand.IsRunningChanged -= Command_IsRunningChanged;
			// Takes the same lock as Command_IsRunningChanged, so a command disposed while running
			// does not leave the view model busy.
			lock (this)
			{
				operation?.Dispose();
				operation = null;
			}
			viewModel = null;
			Command = null;
		}
	}
}
