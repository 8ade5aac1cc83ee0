/*
 * Runs an action on the main thread: inline when already there, otherwise queued with
 * Device.BeginInvokeOnMainThread.
 */
using System;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using ICommand = System.Windows.Input.ICommand;

namespace One.Forms
{
    class UIDispatcher
    {
        SynchronizationContext mainThreadId;

        public UIDispatcher(Thread mainThread)
        {
            this.mainThreadId = SynchronizationContext.Current;
        }

        public void Dispatch(Action action)
        {
            if (action == null) return;

            // A queued action runs later, so the caller cannot rely on it having finished.
            if (MainThread.IsMainThread)
                action();
            else
                Device.BeginInvokeOnMainThread(action);
        }
    }
}
