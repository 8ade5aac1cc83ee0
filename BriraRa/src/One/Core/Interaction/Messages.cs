/*
 * An abstract front for user dialogs. Subclasses implement the primitive dialogs and decide which
 * exceptions count as warnings. The concrete overloads here add default labels, route exceptions
 * to a warning or an error dialog, and always hide error details at first.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;

namespace One.Core.Interaction
{
    public abstract class Messages
    {
        protected abstract void Error(string message, string details, bool showDetails, Action onClose = null);

        public abstract void Warning(string message, Action onClose = null);

        public abstract void Info(string message, string actionLabel1, Action action1, string actionLabel2, Action action2, string actionLabel3 = null, Action action3 = null);

        public abstract Task<bool> Query(string message, string okLabel, string cancelLabel, Action onOk, Action onCancel = null);
        
        /// <summary>
        /// Hidden from the editor and marked obsolete in favour of the awaitable Input below.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("Utilizzare la versione asincrona")]
        public abstract void Input<T>(string message, string okLabel, string cancelLabel, Action<T> onOk, Action onCancel = null, T value = default(T), bool isPassword = false);

        public abstract Task<T> Input<T>(string message, string okLabel, string cancelLabel, T value = default(T), bool isPassword = false);

        protected abstract bool IsWarning(Exception ex);

        public abstract Task<string> Choice(string title, string cancel, string destruction, params string[] buttons);

        /// <summary>
        /// Unwraps one level of TargetInvocationException, as thrown by reflection calls, so the
        /// dialog shows the real cause. Warnings show only the message; other exceptions pass their
        /// full ToString as details.
        /// </summary>
        public virtual void Error(Exception ex, Action onClose = null)
        {
            if (ex is TargetInvocationException && ex.InnerException != null)
                ex = ex.InnerException;

            if (this.IsWarning(ex))
                this.Warning(ex.Message, onClose);
            else
                this.Error(ex.Message, ex.ToString(), onClose);
        }

        public virtual void Error(string message, string details = null, Action onClose = null)
        {
            // Details are passed along but start hidden, because showDetails is false.
            this.Error(message, details, false, onClose);
        }

        public virtual void Info(string message, Action onOk = null)
        {
            // Shows a single OK button; the second and third button slots stay null.
            this.Info(message, "OK", onOk, null, null);
        }

        public Task<bool> Query(string message, Action onOk, Action onCancel = null)
        {
            // Uses the Italian labels "Ok" and "Annulla" for the two buttons.
            return this.Query(message, "Ok", "Annulla", onOk, onCancel);
        }

        public Task<bool> Query(string message, string okLabel, string cancelLabel)
        {
            // Has no callbacks; the caller reads the answer from the awaited bool.
            return this.Query(message, okLabel, cancelLabel, null, null);
        }
    }
}
