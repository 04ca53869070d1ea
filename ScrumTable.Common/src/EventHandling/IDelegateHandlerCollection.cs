using System;

namespace ScrumTable.Common.EventHandling
{
    /// <summary>
    /// Holds event handlers under a key each, as event accessors add and remove them.
    /// </summary>
    public interface IDelegateHandlerCollection<T> : IDisposable where T : class
    {
        bool HasEvents(string key);

        void Add(string key, T toAdd);

        bool Remove(string key, T toRemove);

        /// <summary>
        /// Fires the handlers of the key, if it has any; returns whether it had.
        /// </summary>
        bool TryFire(string key, object sender, EventArgs args);

        void Fire(string key, object sender, EventArgs args);
    }
}
