using System;
using System.Threading.Tasks;

namespace One.Forms.Commands
{
	/// <summary>
	/// Runs its delegate on the calling thread. Subclasses may set func and canExecuteFunc in their
	/// constructor; an async delegate runs on after Execute has returned.
	/// </summary>
	class DelegateCommand<T> : AsyncCommand<T>
	{
		protected Action<DelegateCommand<T>, T> func;
		protected Func<T, bool> canExecuteFunc;

		protected DelegateCommand()
		{
		}

		public DelegateCommand(Action<DelegateCommand<T>, T> func, string runningMessage = null, Func<T, bool> canExecuteFunc = null)
		{
			this.func = func;
			this.runningMessage = runningMessage;
			this.canExecuteFunc = canExecuteFunc;
		}

		public DelegateCommand(Action<DelegateCommand<T>, T> func, Func<T, bool> canExecuteFunc)
			: this(func, null, canExecuteFunc)
		{
		}

		/// <summary>
		/// Running always wins: canExecuteFunc is consulted only when no run is in progress.
		/// </summary>
		public override bool CanExecute(T parameter)
		{
			if (!base.CanExecute(parameter))
				return false;
			return canExecuteFunc == null || canExecuteFunc(parameter);
		}

		public override Task Execute(T parameter)
		{
			func?.Invoke(this, parameter);
			return Task.CompletedTask;
		}
	}
}
