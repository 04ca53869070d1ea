/*
 * Keeps event handlers as a method plus a weak reference to its target, so subscribing does not
 * keep the target alive. Add splits a multicast handler into one entry per delegate. Remove drops
 * one matching entry for each delegate. Raise prunes entries whose target was collected, then
 * calls the rest in the order they were added, with all list access under a lock on the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace ScrumTable.Common.EventHandling
{
    /// <summary>
    /// An event whose handlers do not keep their targets alive: a handler whose target has been
    /// collected is dropped when the event is raised next.
    /// </summary>
    public class FastSmartWeakEvent<T> where T : class
    {
        private readonly List<Entry> _entries = new List<Entry>();

        public void Add(T handler)
        {
            if (handler == null)
            {
                return;
            }
            lock (_entries)
            {
                // T is only constrained to class, hence the cast through object; a T that is not a
                // delegate fails here with an InvalidCastException.
                foreach (Delegate single in ((Delegate)(object)handler).GetInvocationList())
                {
                    _entries.Add(new Entry(single));
                }
            }
        }

        public void Remove(T handler)
        {
            if (handler == null)
            {
                return;
            }
            lock (_entries)
            {
                foreach (Delegate single in ((Delegate)(object)handler).GetInvocationList())
                {
                    // Searching from the end removes the newest match, so after adding h twice,
                    // one Remove(h) leaves one entry.
                    int index = _entries.FindLastIndex(entry => entry.Matches(single));
                    if (index >= 0) { _entries.RemoveAt(index); }
                }
            }
        }

        public void Raise(object sender, EventArgs e)
        {
            Entry[] entries;
            lock (_entries)
            {
                _entries.RemoveAll(entry => !entry.IsAlive);
                // The copy is invoked outside the lock, so handlers may add or remove handlers
                // without changing this pass.
                entries = _entries.ToArray();
            }
            foreach (Entry entry in entries)
            {
                // An exception from one handler leaves this loop, so later handlers are not called
                // on this raise.
                entry.Invoke(sender, e);
            }
        }

        private class Entry
        {
            private readonly WeakReference _target;
            private readonly MethodInfo _method;

            internal Entry(Delegate handler)
            {
                _target = (handler.Target == null) ? null : new WeakReference(handler.Target);
                _method = handler.Method;
            }

            internal bool IsAlive
            {
                get { return _target == null || _target.IsAlive; }
            }

            internal bool Matches(Delegate handler)
            {
                return _method == handler.Method && (_target == null ? handler.Target == null : ReferenceEquals(_target.Target, handler.Target));
            }

            internal void Invoke(object sender, EventArgs e)
            {
                object target = (_target == null) ? null : _target.Target;
                // The target can be collected after Raise pruned the list; such an entry is
                // skipped now and removed on the next raise.
                if (_target != null && target == null)
                {
                    return;
                }
                try
                {
                    _method.Invoke(target, new[] { sender, e });
                }
                catch (TargetInvocationException ex)
                {
                    // Reflection wraps the handler's exception; rethrowing the inner one keeps its
                    // own type and stack trace.
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
        }
    }
}
