/*
 * Keeps event handlers by string key, combining each key's handlers into one multicast delegate so
 * that firing a key calls them all in the order they were added. T must be a delegate type,
 * because Add and Remove cast it to Delegate. A key exists only while it has a handler: removing
 * the last one drops the key, which HasEvents and TryFire rely on. Disposing clears every key.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace ScrumTable.Common.EventHandling
{
    public class DelegateHandlerCollection<T> : DisposeBase, IDelegateHandlerCollection<T> where T : class
    {
        private readonly Dictionary<string, Delegate> _handlers = new Dictionary<string, Delegate>();

        public bool HasEvents(string key)
        {
            return _handlers.ContainsKey(key);
        }

        public void Add(string key, T toAdd)
        {
            Delegate current;
            _handlers.TryGetValue(key, out current);
            Delegate combined = Delegate.Combine(current, (Delegate)(object)toAdd);
            // Combining null with no existing handler gives null, so no empty entry is stored.
            if (combined != null) { _handlers[key] = combined; }
        }

        public bool Remove(string key, T toRemove)
        {
            Delegate current;
            if (toRemove == null || !_handlers.TryGetValue(key, out current))
            {
                return false;
            }
            Delegate remaining = Delegate.Remove(current, (Delegate)(object)toRemove);
            if (remaining == null) { _handlers.Remove(key); }
            else { _handlers[key] = remaining; }
            // Delegate.Remove returns the same instance when the handler was not in the list, so
            // this reports false in that case.
            return remaining != current;
        }

        public bool TryFire(string key, object sender, EventArgs args)
        {
            Delegate handler;
            if (!_handlers.TryGetValue(key, out handler))
            {
                return false;
            }
            try
            {
                handler.DynamicInvoke(sender, args);
            }
            catch (TargetInvocationException e)
            {
                // Unwraps the handler's own exception from DynamicInvoke's wrapper and rethrows it
                // with its original stack trace.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return true;
        }

        public void Fire(string key, object sender, EventArgs args)
        {
            // The found result is dropped, so firing an unknown key does nothing.
            TryFire(key, sender, args);
        }

        protected override void ReleaseManagedResources()
        {
            _handlers.Clear();
        }
    }
}
