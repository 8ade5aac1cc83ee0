/*
 * Keeps a shared static list of commands that are currently running, so a command cannot start
 * again until its context is disposed. BeginExecute adds the command and disposing the returned
 * context removes it, and each step calls ChangeCanExecute so bound controls query CanExecute
 * again.
 */
using LorleTec.Foundations;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;

namespace One.Forms {
	public static class CommandExtensions {
		private static List<CommandExecutionContext> commands = new List<CommandExecutionContext>();

		public static bool IsExecuting(this Command command) {
			return commands.FirstOrDefault(item => item.Command == command) != null;
		}

		public static CommandExecutionContext BeginExecute(this Command command) {
			var context = new CommandExecutionContext(command);
			context.Completed += Context_Completed;
			// A second BeginExecute on the same command before the first context is disposed
			// throws NotSupportedException instead of adding the command again.
			if (commands.FirstOrDefault(item => item.Command == command) == null) {
				commands.Add(context);
				command.ChangeCanExecute();
			}
			else {
				throw new System.NotSupportedException($"Il comando {command.GetType().Name} hashcode {command.GetHashCode()}, è già presente fra i comandi in esecuzione (chiamata ricorsiva?)");
			}
			return context;
		}

		private static void Context_Completed(object sender, System.EventArgs e) {
			var context = (CommandExecutionContext)sender;
			if (commands.Remove(context)) {
				context.Command.ChangeCanExecute();
			}
		}
	}
}
