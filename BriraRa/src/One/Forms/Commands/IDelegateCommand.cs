using System.Windows.Input;

namespace One.Forms.Commands
{
	/// <summary>
	/// A command that can be told to raise CanExecuteChanged, so bindings query CanExecute again.
	/// </summary>
	public interface IDelegateCommand : ICommand
	{
		void NotifyCanExecuteChanged();
	}
}
