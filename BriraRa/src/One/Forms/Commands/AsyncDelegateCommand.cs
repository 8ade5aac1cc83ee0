/*
 * Builds commands from plain delegates on top of AsyncCommand, running the delegate inside
 * Task.Run on a thread-pool thread. The three-parameter class holds the delegate, an optional
 * predicate and a running message. The narrower classes only fix the parameter or result type,
 * adapting an Action into a function that returns null.
 */
using System;
using System.Threading.Tasks;

namespace One.Forms.Commands
{
	class AsyncDelegateCommand : AsyncDelegateCommand<object>
	{
		public AsyncDelegateCommand(Action<AsyncDelegateCommand<object, object>, object> action, string runningMessage = null, Func<object, bool> canExecuteFunc = null)
			: base(action, runningMessage, canExecuteFunc)
		{ }
	}

	class AsyncDelegateCommand<T> : AsyncDelegateCommand<T, object>
	{
		public AsyncDelegateCommand(Action<AsyncDelegateCommand<T, object>, T> action, string runningMessage = null, Func<T, bool> canExecuteFunc = null)
			: base((sender, args) => 
			{ 
				action.Invoke(sender, args); 
				return null; 
			}, runningMessage, canExecuteFunc)
		{ }
	}

	class AsyncDelegateCommand<T, TResult> : AsyncCommand<T, TResult>
	{
		private Func<AsyncDelegateCommand<T, TResult>, T, TResult> func;
		private Func<T, bool> canExecuteFunc;
		private string runningMessage;

		public AsyncDelegateCommand(Func<AsyncDelegateCommand<T, TResult>, T, TResult> func, string runningMessage = null, Func<T, bool> canExecuteFunc = null)
		{
			this.func = func;
			this.canExecuteFunc = canExecuteFunc;
			this.runningMessage = runningMessage;
		}

		public override bool CanExecute(T parameter)
		{
			// The running check comes first, so a busy command reports false without calling the
			// predicate.
			if (!base.CanExecute(parameter))
				return false;
			if (canExecuteFunc == null)
				return true;
			return canExecuteFunc(parameter);
		}

		public override Task<TResult> Execute(T parameter)
		{
			return Task.Run(() => func(this, parameter));
		}

		protected override void SetIsRunning(bool newValue, string message = null)
		{
			// The running message is sent only when the run starts; clearing the flag passes the
			// default null.
			if (newValue)
				message = runningMessage;
			base.SetIsRunning(newValue, message);
		}
	}
}
