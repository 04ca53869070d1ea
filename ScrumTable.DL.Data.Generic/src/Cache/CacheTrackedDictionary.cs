using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ScrumTable.Common;

namespace ScrumTable.DL.Data.Generic.Cache
{
    /// <summary>
    /// A tracked value of a cache element: its value, the value it had when it was last saved,
    /// and whether it changed since.
    /// </summary>
    public interface ICacheTrackedDictionaryBucket
    {
        string Name { get; }

        object Value { get; }

        object OriginalValue { get; }

        bool IsDirty { get; }
    }

    /// <summary>
    /// The values of a cache element by name, with the changes made since they were last saved.
    /// </summary>
    public class CacheTrackedDictionary : INotifyPropertyChanged, INotifyPropertyChanging
    {
        private readonly Dictionary<string, Bucket> _buckets = new Dictionary<string, Bucket>();

        public event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangingEventHandler PropertyChanging;

        public bool IsDirty
        {
            get { return _buckets.Values.Any(bucket => bucket.IsDirty); }
        }

        public IEnumerable<ICacheTrackedDictionaryBucket> ChangedBuckets
        {
            get { return _buckets.Values.Where(bucket => bucket.IsDirty).Cast<ICacheTrackedDictionaryBucket>().ToList(); }
        }

        public IEnumerable<string> Names
        {
            get { return _buckets.Keys; }
        }

        public bool Contains(string name)
        {
            return _buckets.ContainsKey(name);
        }

        public T TryGetTrackedValue<T>(string name)
        {
            Bucket bucket;
            if (name != null && _buckets.TryGetValue(name, out bucket) && bucket.Value is T)
            {
                return (T)bucket.Value;
            }
            return default(T);
        }

        /// <summary>
        /// Sets a value as it was loaded: the change is not tracked.
        /// </summary>
        public void SetTrackedValue<T>(string name, T oldValue, T newValue)
        {
            PreCondition.AssertNotNull(name, "name");

            Bucket bucket = GetBucket(name);
            bool changed = !Equals(bucket.Value, newValue);
            if (changed) { OnPropertyChanging(name); }
            bucket.Value = newValue;
            bucket.OriginalValue = newValue;
            bucket.IsDirty = false;
            if (changed) { OnPropertyChanged(name); }
        }

        /// <summary>
        /// Changes a value; the change is tracked until it is saved.
        /// </summary>
        public void TrackChange<T>(string name, T newValue)
        {
            PreCondition.AssertNotNull(name, "name");

            Bucket bucket = GetBucket(name);
            if (Equals(bucket.Value, newValue))
            {
                return;
            }
            OnPropertyChanging(name);
            bucket.Value = newValue;
            bucket.IsDirty = true;
            OnPropertyChanged(name);
        }

        public void RemoveDirtyFlag()
        {
            foreach (Bucket bucket in _buckets.Values)
            {
                bucket.OriginalValue = bucket.Value;
                bucket.IsDirty = false;
            }
        }

        /// <summary>
        /// Copies the values and their change state from another dictionary.
        /// </summary>
        public void ImportValues(CacheTrackedDictionary toImport)
        {
            PreCondition.AssertNotNull(toImport, "toImport");

            foreach (Bucket bucket in toImport._buckets.Values)
            {
                _buckets[bucket.Name] = bucket.Clone();
            }
        }

        /// <summary>
        /// Takes the values a saved copy came back with: saved values where nothing changed since,
        /// newer back-end values always; a failed save marks its changes as changes again.
        /// </summary>
        public void MergeChanges(CacheTrackedDictionary toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            PreCondition.AssertNotNull(toMerge, "toMerge");
            PreCondition.AssertNotNull(saveProgressFeedback, "saveProgressFeedback");

            foreach (Bucket merged in toMerge._buckets.Values)
            {
                Bucket bucket = GetBucket(merged.Name);
                switch (saveProgressFeedback.State)
                {
                    case CacheSavePairState.Error:
                        if (merged.IsDirty && !bucket.IsDirty)
                        {
                            bucket.IsDirty = true;
                            bucket.OriginalValue = merged.OriginalValue;
                        }
                        break;
                    case CacheSavePairState.Updated:
                        SetTrackedValue(merged.Name, bucket.Value, merged.Value);
                        break;
                    case CacheSavePairState.Saved:
                        if (!bucket.IsDirty)
                        {
                            SetTrackedValue(merged.Name, bucket.Value, merged.Value);
                        }
                        break;
                }
            }
        }

        private Bucket GetBucket(string name)
        {
            Bucket bucket;
            if (!_buckets.TryGetValue(name, out bucket))
            {
                bucket = new Bucket { Name = name };
                _buckets[name] = bucket;
            }
            return bucket;
        }

        private void OnPropertyChanging(string name)
        {
            if (PropertyChanging != null) { PropertyChanging(this, new PropertyChangingEventArgs(name)); }
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(name)); }
        }

        private class Bucket : ICacheTrackedDictionaryBucket
        {
            public string Name { get; set; }

            public object Value { get; set; }

            public object OriginalValue { get; set; }

            public bool IsDirty { get; set; }

            internal Bucket Clone()
            {
                return (Bucket)MemberwiseClone();
            }
        }
    }
}
