/*
 * Raises property-change notifications for derived objects. Every notification path except
 * RaisePropertyChanged goes through OnPropertyChanged, which passes the event to the static
 * PropertyChangedDispatcher when one is set and otherwise raises the instance PropertyChanged
 * event. The dispatcher is shared by all instances, so setting it reroutes notifications for every
 * object of this type.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using LorleTec.Foundations;
using System.ComponentModel;

namespace One.Core.Binding
{
    public abstract class ObservableObject : IObservableObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Static and shared by every instance; while it is non-null, OnPropertyChanged does not
        /// invoke PropertyChanged.
        /// </summary>
        public static PropertyChangedEventHandler PropertyChangedDispatcher;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableObject()
        {

        }

        public void NotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            var propertyName = this.GetPropertyNameFromExpression(property);
            NotifyPropertyChanged(propertyName);
        }

        public void NotifyPropertyChanged(PropertyChangedEventArgs changedEventArgs)
        {
            OnPropertyChanged(changedEventArgs);
        }

        public void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var changedEventArgs = new PropertyChangedEventArgs(propertyName);
            OnPropertyChanged(changedEventArgs);
        }

        [Obsolete("Non usare")]
        public virtual void NotifyAllPropertiesChanged()
        {
            var changedEventArgs = new PropertyChangedEventArgs("");
            OnPropertyChanged(changedEventArgs);
        }

        /// <summary>
        /// Only one of the two runs, the dispatcher or the instance handlers, never both.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var done = TryDispatchPropertyChanged(this, e);
            if (!done)
                PropertyChanged?.Invoke(this, e);

        }

        /// <summary>
        /// Skips the dispatcher and invokes the handlers synchronously on the calling thread.
        /// </summary>
        public void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }


        protected virtual bool SetAndNotifyIfChanged<T>(ref T propertyValue, T proposedValue, [CallerMemberName] string propertyName = null)
        {
            // object.Equals treats two nulls as equal and compares value types after boxing; a
            // field of 5 given 5 returns false and raises nothing.
            var notify = !(Equals(propertyValue, proposedValue));
            if (notify)
            {
                propertyValue = proposedValue;
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
            return notify;
        }


        /// <summary>
        /// Returns true once the dispatcher has been called; the caller then leaves the event
        /// untouched.
        /// </summary>
        public static bool TryDispatchPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            var result = false;

            if (PropertyChangedDispatcher != null)
            {
                PropertyChangedDispatcher(sender, e);
                result = true;
            }


            return result;
        }


    }
}
