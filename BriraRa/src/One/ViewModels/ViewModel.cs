using System;
using System.Threading;
using LorleTec.Foundations;

namespace One.ViewModels
{
    /// <summary>
    /// Base of the view models: a title and a busy state. The view model is busy while at least one
    /// operation begun with BeginOperation has not ended; IsBusyText holds the last message given.
    /// </summary>
    public class ViewModel : ObservableObject
    {
        private string title;
        private string isBusyText;
        private int operations;

        public string Title
        {
            get => title;
            set => SetAndNotifyIfChanged(ref title, value);
        }

        public string IsBusyText
        {
            get => isBusyText;
            set => SetAndNotifyIfChanged(ref isBusyText, value);
        }

        public bool IsBusy => Volatile.Read(ref operations) > 0;

        public bool IsNotBusy => !IsBusy;

        /// <summary>
        /// Begins an operation; disposing the result ends it (once), as EndOperation does.
        /// </summary>
        public IDisposable BeginOperation(string message = null)
        {
            if (message != null)
                IsBusyText = message;
            if (Interlocked.Increment(ref operations) == 1)
                NotifyIsBusyChanged();
            return new Operation(this);
        }

        /// <summary>
        /// Ends an operation begun with BeginOperation; with none open it does nothing.
        /// </summary>
        public void EndOperation()
        {
            int count;
            do
            {
                count = Volatile.Read(ref operations);
                if (count == 0)
                    return;
            }
            while (Interlocked.CompareExchange(ref operations, count - 1, count) != count);
            if (count == 1)
                NotifyIsBusyChanged();
        }

        private void NotifyIsBusyChanged()
        {
            NotifyPropertyChanged(nameof(IsBusy));
            NotifyPropertyChanged(nameof(IsNotBusy));
        }

        private class Operation : IDisposable
        {
            private ViewModel viewModel;

            public Operation(ViewModel viewModel)
            {
                this.viewModel = viewModel;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref viewModel, null)?.EndOperation();
            }
        }
    }
}
