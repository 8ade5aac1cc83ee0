using System;

namespace One.Core
{
    /// <summary>
    /// A message with one accept action; the message text starts empty.
    /// </summary>
    public class DisplayMessage : MessageEventArgs
    {
        public virtual Action OnAccept { get; set; }

        /// <summary>
        /// Default label for the accept button.
        /// </summary>
        public string AcceptLabel { get; set; } = "Ok";

        public DisplayMessage()
            : base("")
        {

        }
    }

    /// <summary>
    /// Adds a cancel path to DisplayMessage; the cancel label defaults to the Italian text below.
    /// </summary>
    public class QueryMessage : DisplayMessage
    {
        public Action OnCancel { get; set; }
        public string CancelLabel { get; set; } = "Annulla";
    }

    public class ErrorMessage : DisplayMessage
    {
        public Exception Exception { get; private set; }

        /// <summary>
        /// Stores the exception only; Message stays empty unless set.
        /// </summary>
        public ErrorMessage(Exception ex)
        {
            this.Exception = ex;
        }
    }

    /// <summary>
    /// Offers a set of buttons; OnAccept receives the label of the chosen button.
    /// </summary>
    public class ChoiceMessage : MessageEventArgs
    {
        public ChoiceMessage()
            : base("")
        { }

        public string[] Buttons { get; set; }

        public string CancelLabel { get; set; }

        public string DestroyLabel { get; set; }
        
        public Action<string> OnAccept { get; set; }

        public Action OnCancel { get; set; }
    }

    public class ErrorEventArgs : EventArgs
    {
        public Exception Exception { get; set; }

        public ErrorEventArgs(Exception exception)
        {
            this.Exception = exception;
        }
    }

    /// <summary>
    /// Provides some additional data used after the command has been executed.
    /// </summary>
    public class ExecutionCompletedEventArgs : EventArgs
    {
        private object commandParameter;

        /// <summary>
        /// Create a new instance of the ExecutionCompletedEventArgs class.
        /// </summary>
        /// <param name="commandParameter">Parameter passed to the asynchronous command</param>
        public ExecutionCompletedEventArgs(object commandParameter)
        {
            this.commandParameter = commandParameter;
        }

        /// <summary>
        /// Gets the parameter object that has been passed to the asynchronous command's
        /// execution.
        /// </summary>
        /// <typeparam name="T">Type of the parameter</typeparam>
        /// <returns>Parameter passed to the asynchronous command</returns>
        public T GetCommandParameter<T>()
        {
            // A direct cast, so a wrong T throws InvalidCastException, and a null parameter with a
            // value-type T throws NullReferenceException.
            return (T)this.commandParameter;
        }
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(String message)
        {
            Message = message;
        }

        public String Message
        {
            get;
            set;
        }
    }

    public class ProgressEventArgs : MessageEventArgs
    {
        public ProgressEventArgs()
            : base("")
        {
        }

        public ProgressEventArgs(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Uses the double overload; an int argument also binds here, not to the string one.
        /// </summary>
        public ProgressEventArgs(double progress)
            : base("")
        {
            this.Progress = progress;
        }

        public double Progress { get; set; }
    }
}
