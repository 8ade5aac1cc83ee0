/*
 * Lets code register one callback per property of an object that raises PropertyChanged, through a
 * fluent handler. Observe creates the handler, which subscribes to the event at once. On adds
 * callbacks keyed by property name, Remove drops them, and UnObserve unsubscribes and clears them
 * all. The handler keeps only a weak reference to the target, but the event subscription keeps the
 * handler alive as long as the target lives, until UnObserve runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using LorleTec.Foundations.Utils;

namespace LorleTec.Foundations
{
    public static class INotifyPropertyChangedExtensions
    {
        public static ObserveHandler<T> Observe<T>(this T target) where T : INotifyPropertyChanged
        {
            return new ObserveHandler<T>(target);
        }
    }

    public class ObserveHandler<T>
    {
        private WeakReference<INotifyPropertyChanged> target;
        /// <summary>
        /// At most one callback per property name; ConcurrentDictionary lets registrations and
        /// removals run while events are dispatched on other threads.
        /// </summary>
        private ConcurrentDictionary<string, Action<T>> callbacks = new ConcurrentDictionary<string, Action<T>>();

        internal ObserveHandler(INotifyPropertyChanged target)
        {
            this.target = new WeakReference<INotifyPropertyChanged>(target);
            target.PropertyChanged += OnTargetPropertyChanged;
        }

        public ObserveHandler<T> On(Expression<Func<T, object>> property, Action<T> callback)
        {
            var propertyInfo = PropertyInfoUtils.GetPropertyInfoFromExpression(property);
            var propertyName = propertyInfo?.Name;
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentException($"impossibile trovare la proprieta' per {typeof(T).Name}");
            // A second registration for the same property throws instead of replacing the first.
            if (!callbacks.TryAdd(propertyName, callback))
                throw new ArgumentException("callback già definita per la proprietà " + propertyName);

            return this;
        }

        public ObserveHandler<T> On(Action<T> callback, params Expression<Func<T, object>>[] properties)
        {
            if (properties == null)
                throw new ArgumentNullException(nameof(properties));
            if (properties.Length == 0)
                throw new ArgumentException("specificare almeno una proprietà", nameof(properties));

            // Properties are registered in turn, so if one is already taken, the ones before it
            // stay registered when the exception surfaces.
            foreach (var property in properties)
            {
                On(property, callback);
            }

            return this;
        }

        public bool Remove(Expression<Func<T, object>> property)
        {
            var propertyInfo = PropertyInfoUtils.GetPropertyInfoFromExpression(property);
            var propertyName = propertyInfo?.Name;
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentException($"impossibile trovare la proprieta' per {typeof(T).Name}");
            return callbacks.TryRemove(propertyName, out Action<T> callBack);
        }

        public int Remove(Action<T> callback)
        {
            // Matches by delegate equality and collects the entries first. The count includes only
            // removals that succeed, so entries removed concurrently are not counted.
            var items = callbacks.Where(item => item.Value == callback).ToList();
            int rem = 0;
            foreach (var item in items)
            {
                if (callbacks.TryRemove(item.Key, out Action<T> callBack))
                    rem++;
            }
            return rem;
        }

        public void UnObserve()
        {
            // If the target has been collected there is no subscription left to undo; the
            // callbacks are cleared either way.
            if (target.TryGetTarget(out INotifyPropertyChanged canTarget))
            {
                canTarget.PropertyChanged -= OnTargetPropertyChanged;
            }
            callbacks.Clear();
        }

        private void OnTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var propertyName = e?.PropertyName;
            // By the PropertyChanged convention, a null or empty name means all properties
            // changed, so every callback runs.
            if (string.IsNullOrEmpty(propertyName))
            {
                foreach (var callback in callbacks)
                {
                    // sender is cast to T, so an event raised with another sender type throws
                    // InvalidCastException.
                    callback.Value?.Invoke((T)sender);
                }
            }
            else
            {
                bool found = false;
                Action<T> callback = null;
                if (propertyName != null) found = callbacks.TryGetValue(propertyName, out callback);
                if (found && callback != null)
                {
                    callback((T)sender);
                }
            }
        }
    }
}
