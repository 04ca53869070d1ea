/*
 * Test helper that counts the PropertyChanging and PropertyChanged events an object raises, split
 * into those for the watched PropertyName and all others. Register subscribes both handlers and
 * returns a disposable that unsubscribes them. When a value getter is given, each matching event
 * also records what the getter returns at that moment, giving the values before and after a
 * change.
 */
using System;
using System.ComponentModel;

namespace ScrumTable.Common.Test
{
    public class NotifyPropertyTestStub<TTest, TValue> where TTest : INotifyPropertyChanged, INotifyPropertyChanging
    {
        private readonly TTest _dataObject;
        private readonly Func<TValue> _toGetValue;

        public int PropertyFiredCount { get; private set; }

        public int PropertyFiringCount { get; private set; }

        public int OtherPropertyFiredCount { get; private set; }

        public int OtherPropertyFiringCount { get; private set; }

        public TValue FiredValue { get; private set; }

        public TValue FiringValue { get; private set; }

        /// <summary>
        /// Null watches every property, so every event counts as matching and the Other counters
        /// stay at zero.
        /// </summary>
        public string PropertyName { set; get; }

        public NotifyPropertyTestStub(TTest dataObject, Func<TValue> toGetValue = null)
        {
            PreCondition.AssertNotNull(dataObject, "dataContext");
            _dataObject = dataObject;
            _toGetValue = toGetValue;
        }

        /// <summary>
        /// Meant for a using block, so the handlers are removed when the block ends; e.g. using
        /// (stub.Register()) { obj.Name = "x"; }.
        /// </summary>
        public IDisposable Register()
        {
            RegisterEvents();

            return new DisposeAction(UnregisterEvents);
        }

        public virtual void RegisterEvents()
        {
            _dataObject.PropertyChanged += OnExpectedEventRetrieved;
            _dataObject.PropertyChanging += OnExpectedEventRetrieving;
        }

        public virtual void UnregisterEvents()
        {
            _dataObject.PropertyChanging -= OnExpectedEventRetrieving;
            _dataObject.PropertyChanged -= OnExpectedEventRetrieved;
        }

        private void OnExpectedEventRetrieved(object sender, PropertyChangedEventArgs args)
        {
            // When PropertyName is set, an event with any other name, including a null or empty
            // name, is counted as other.
            if (PropertyName == null || PropertyName == args.PropertyName)
            {
                if (_toGetValue != null)
                {
                    FiredValue = _toGetValue();
                }
                PropertyFiredCount++;
            }
            else
            {
                OtherPropertyFiredCount++;
            }
        }

        private void OnExpectedEventRetrieving(object sender, PropertyChangingEventArgs args)
        {
            if (PropertyName == null || PropertyName == args.PropertyName)
            {
                if (_toGetValue != null)
                {
                    // If the object raises PropertyChanging before it assigns, FiringValue holds
                    // the old value and FiredValue the new one.
                    FiringValue = _toGetValue();
                }
                PropertyFiringCount++;
            }
            else
            {
                OtherPropertyFiringCount++;
            }
        }
    }

    /// <summary>
    /// Variant without a value getter, so FiredValue and FiringValue stay null and only the counts
    /// are kept.
    /// </summary>
    public class NotifyPropertyTestStub<TTest> : NotifyPropertyTestStub<TTest, object> where TTest : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public NotifyPropertyTestStub(TTest dataObject) : base(dataObject, null)
        {
        }
    }
}
