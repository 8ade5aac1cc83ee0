/*
 * Adds to INotifyPropertyChanged a public method that takes ready-made event arguments for raising
 * a change.
 */
using System.ComponentModel;

namespace One.Core.Binding
{
    public interface IObservableObject : INotifyPropertyChanged
    {
        void RaisePropertyChanged(PropertyChangedEventArgs e);
    }
}
