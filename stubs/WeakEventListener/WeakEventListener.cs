// Stand-in for the WeakEventListener library's WeakEventListener: OnEvent, subscribed to an event, hands the event
// to OnEventAction together with the listening instance, which it holds only weakly, so a subscription does not
// keep the listener alive; once the listener is collected, events are dropped.
using System;

namespace WeakEventListener
{
    public class WeakEventListener<TInstance, TSource, TEventArgs> where TInstance : class
    {
        readonly WeakReference<TInstance> weakInstance;

        public WeakEventListener(TInstance instance)
        {
            weakInstance = new WeakReference<TInstance>(instance);
        }

        public Action<TInstance, TSource, TEventArgs> OnEventAction { get; set; }

        public void OnEvent(TSource source, TEventArgs eventArgs)
        {
            if (weakInstance.TryGetTarget(out var instance))
            {
                OnEventAction?.Invoke(instance, source, eventArgs);
            }
        }
    }
}
