/*
 * Extends INotifyPropertyChanged with a public method taking PropertyChangedEventArgs.
 */
using System.ComponentModel;

namespace LorleTec.Foundations
{
    public interface IObservableObject : INotifyPropertyChanged
    {
        void NotifyPropertyChanged(PropertyChangedEventArgs e);
    }
}
