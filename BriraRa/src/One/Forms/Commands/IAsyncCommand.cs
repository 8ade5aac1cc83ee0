using System;
using System.Windows.Input;
using One.Core;

namespace One.Forms.Commands
{
	/// <summary>
	/// A command whose execution runs on; IsRunningChanged carries the message to show meanwhile.
	/// </summary>
	public interface IAsyncCommand : ICommand
	{
		bool IsRunning { get; }

		event EventHandler<MessageEventArgs> IsRunningChanged;
	}
}
