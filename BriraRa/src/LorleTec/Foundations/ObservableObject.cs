using System;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LorleTec.Foundations
{
    public abstract class ObservableObject : IObservableObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Dispatcher Property Changed Event
        /// </summary>
        public static PropertyChangedEventHandler PropertyChangedDispatcher;

        /// <summary>
        /// Property Changed Event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ObservableObject()
        {
        }

        /// <summary>
        /// Notify any subscribers on a property change.
        /// Tries the dispatcher for the threading context first, falls back to raising all
        /// property changed events directly.
        /// </summary>
        public void NotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            var name = this.GetPropertyNameFromExpression(property);
            NotifyPropertyChanged(name);
        }

        /// <summary>
        /// Notify the PropertyChangedEventArgs directly. 
        /// </summary>
        /// <param name="changedEventArgs"></param>
        public void NotifyPropertyChanged(PropertyChangedEventArgs changedEventArgs)
        {
            OnPropertyChanged(changedEventArgs);
        }

        /// <summary>
        /// Notify the property by name specified.
        /// </summary>
        /// <param name="propertyName"></param>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName supplies the calling property's name. A null or empty name
            // conventionally tells bindings that all properties changed.
            var changedEventArgs = new PropertyChangedEventArgs(propertyName);
            OnPropertyChanged(changedEventArgs);
        }

        /// <summary>
        /// Raise any property changed events on the provided dispatcher or on this object.
        /// </summary>
        /// <param name="e"></param>
        virtual protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // While a dispatcher is set, this object's own PropertyChanged subscribers are not
            // raised here. Reaching them is left to the dispatcher.
            var dispatchSuccessful = TryDispatchPropertyChanged(this, e);

            if (!dispatchSuccessful)
                RaisePropertyChangedEvent(e);
        }

        /// <summary>
        /// Raise an OnPropertyChanged event for any bindings
        /// </summary>
        /// <param name="e"></param>
        virtual public void RaisePropertyChangedEvent(PropertyChangedEventArgs e)
        {
            // With no subscribers this does nothing.
            this.PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Set the provided property to the value proposed given if there is a change.
        /// Returns whether or not the value was changed or not.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertyValue"></param>
        /// <param name="proposedValue"></param>
        /// <param name="propertyName"></param>
        virtual protected bool SetAndNotifyIfChanged<T>(ref T propertyValue, T proposedValue, [CallerMemberName] string propertyName = null)
        {
            // True when the values differ, and only then is the field written and a notice sent.
            // Object.Equals treats two nulls as equal and otherwise uses the stored value's own
            // Equals.
            var valueEquals = !Object.Equals(propertyValue, proposedValue);
            if (valueEquals)
            {
                // The field is assigned before notifying, so handlers that read the property see
                // the new value.
                propertyValue = proposedValue;
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
            return valueEquals;
        }

        /// <summary>
        /// Get a value indicating whether or not a dispatcher is available to call. 
        /// </summary>
        /// <returns></returns>
        public static bool TryDispatchPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            bool dispatchSuccessful = false;
            // The dispatcher is static, so setting it reroutes notices from every ObservableObject
            // instance.
            if (PropertyChangedDispatcher != null)
            {
                dispatchSuccessful = true;
                PropertyChangedDispatcher(sender, e);
            }
            return dispatchSuccessful;
        }
    }
}
