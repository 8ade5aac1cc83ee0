/*
 * Holds a list of validation error messages and a busy flag for a view model, and raises
 * property-change notifications and plain events when either changes. Derived classes call
 * ValidateProperty once per rule to add or remove that rule's message, then call Validate to
 * announce the new IsValid state. The constructor calls Validate once, so listeners see the
 * starting state. Error joins all messages, one per line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using One.Core.Binding;

namespace BriraRa.Core.Binding
{
    public abstract class ViewModelBase : ObservableObject
    {
        /// <summary>
        /// Error messages are matched by their text, so two rules that share a message also share
        /// one entry here.
        /// </summary>
        private readonly List<string> errors = new List<string>();
        private bool isBusy;

        public ViewModelBase()
        {
            // Validate is virtual, so an override runs here before the derived constructor body
            // has run.
            this.Validate();
        }

        public event EventHandler IsBusyChanged;

        public event EventHandler IsValidChanged;

        public bool IsValid => (this.errors.Count == 0);

        protected List<string> Errors => this.errors;

        public virtual string Error
        {
            get
            {
                // Appends each message with a line break and then trims the result, so the last
                // newline is dropped. For example ["A", "B"] gives "A" and "B" on two lines, and
                // no errors gives an empty string.
                return this.errors.Aggregate(new System.Text.StringBuilder(), (b, s) => b.AppendLine(s)).ToString().Trim();
            }
        }
        
        protected virtual void Validate()
        {
            // Raises IsValid first, then Errors, then the event, so event handlers see the
            // notified state.
            this.NotifyPropertyChanged(nameof(this.IsValid));
            this.NotifyPropertyChanged(nameof(this.Errors));
            this.IsValidChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void ValidateProperty(Func<bool> validate, string error)
        {
            // validate returns true when the rule is broken. True adds the message if it is not
            // already there; false removes it. Nothing is notified here, so call Validate after
            // the rules have run.
            if (validate())
            {
                if (!this.Errors.Contains(error))
                    this.Errors.Add(error);
            }
            else
                this.Errors.Remove(error);
        }

        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }

            set
            {
                // Setting the same value again raises nothing.
                if (this.isBusy != value)
                {
                    this.isBusy = value;
                    this.NotifyPropertyChanged(nameof(this.IsBusy));
                    this.OnIsBusyChanged();
                }
            }
        }

        protected virtual void OnIsBusyChanged()
        {
            this.IsBusyChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
