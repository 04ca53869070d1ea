using System;
using System.Collections.Generic;
using ScrumTable.Common;
using ScrumTable.Common.EventHandling;
using ScrumTable.DL.Data.Generic.Properties;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace ScrumTable.DL.Data.Generic.Cache
{
    /// <summary>
    /// Base class of all elements that live inside the local repository.
    /// </summary>
    public abstract class CacheElementBase : DisposeBase, ICacheElement, ICloneable
    {
        #region Events

        private readonly FastSmartWeakEvent<PropertyChangedEventHandler>
            _pptyChangedEvents = new FastSmartWeakEvent<PropertyChangedEventHandler>();
        private readonly FastSmartWeakEvent<PropertyChangingEventHandler>
            _pptyChangingEvents = new FastSmartWeakEvent<PropertyChangingEventHandler>();

        #endregion

        #region Internals

        internal const string NamePropertyName = "Name";

        private const string ToStringFormat = "{0} - {1}";
        private const string BackEndIdPropertyName = "BackEndId";
        private const string IsSynchronizedPropertyName = "IsSynchronized";

        private readonly CacheTrackedDictionary _trackingProperties;
        private readonly string _uniqueId;

        private bool _isSynchronized = true;
        private string _backEndId;

        #endregion

        #region ICacheElement Members

        /// <summary>
        /// The list of all available attributes.
        /// </summary>
        public IDictionary<string, object> Attributes { get; private set; }

        /// <summary>
        /// The current tracked revision of the element.
        /// </summary>
        public int Revision { get; set; }

        /// <summary>
        /// Identifies the order index of all elements.
        /// </summary>
        public double OrderIndex { get; private set; }

        /// <summary>
        /// Indicates whether the element contains a valid id or not.
        /// </summary>
        public bool HasId
        {
            // -1 marks an element without a back-end id, and AssignId refuses to return an id to
            // this value.
            get { return Id != -1; }
        }

        /// <summary>
        /// Accesses the back-end id of the element which never changes over
        /// the lifecycle of the element.
        /// </summary>
        public virtual int Id { get; protected set; }

        /// <summary>
        /// Accesses the name of the element.
        /// </summary>
        public virtual string Name
        {
            get
            {
                return Values.TryGetTrackedValue<string>(NamePropertyNamePrivate);
            }

            set
            {
                TrackValueChange(NamePropertyNamePrivate, value);
            }
        }

        /// <summary>
        /// Identifies the unique id of the item within the context.
        /// </summary>
        public string UniqueId
        {
            get
            {
                return _uniqueId;
            }
        }

        /// <summary>
        /// Accesses the reference name.
        /// </summary>
        [SuppressMessage("naming", "CA1720", Justification = "Not applicable - method case has changed.")]
        public virtual string ReferenceName
        {
            // When a subclass does not override this, the reference name is the unique id.
            get { return UniqueId; }
        }

        /// <summary>
        /// Cachetracking category for this instance.
        /// </summary>
        public string Category
        {
            get
            {
                // The category is looked up from the runtime type, so every subclass maps to its
                // own category.
                return CacheElementFactory.GetCategoryByType(GetType());
            }
        }

        /// <summary>
        /// Identifies the list of tracked changed values of the element.
        /// </summary>
        public IEnumerable<ICacheTrackedDictionaryBucket> ChangedValues
        {
            get { return Values.ChangedBuckets; }
        }

        /// <summary>
        /// Accesses the current owner context of the element.
        /// </summary>
        public virtual CacheContext OwnerContext
        {
            get
            {
                // A top-level element has no owner context unless a subclass overrides this.
                // Otherwise the lookup walks up through every parent.
                if (Parent == null)
                {
                    return null;
                }

                return Parent.OwnerContext;
            }
        }

        /// <summary>
        /// Accesses the current owner project of the element.
        /// </summary>
        public virtual CacheProject Project
        {
            get
            {
                // The project is resolved through the same parent walk, so a top-level element
                // returns null unless it overrides this property.
                if (Parent == null)
                {
                    return null;
                }

                return Parent.Project;
            }
        }

        /// <summary>
        /// Accesses the parent of the current element.
        /// The parent may be null in case this item is a top level element.
        /// </summary>
        public ICacheElement Parent { get; set; }

        /// <summary>
        /// Indicates whether the current item is dirty or not.
        /// Will not track a dirty state of any children, so you may want to overwrite this property for say a project.
        /// </summary>
        public virtual bool CurrentIsDirty
        {
            get
            {
                return _trackingProperties.IsDirty;
            }
        }

        /// <summary>
        /// Indicates whether the element is dirty at the moment.
        /// </summary>
        public virtual bool IsDirty
        {
            get
            {
                // By default only the element's own values count. Subclasses may widen this to
                // include children.
                return CurrentIsDirty;
            }
        }

        /// <summary>
        /// Indicates whether the element is connected to the element context or not.
        /// When disconnected, events will not be forwarded to the cache element instance.
        /// </summary>
        public bool IsContextConnected
        {
            get
            {
                // An element is connected only when its parent chain ends in an owner context. A
                // parent whose chain has no context leaves the element disconnected.
                return OwnerContext != null;
            }
        }

        /// <summary>
        /// Indicates whether the element is synchronized with the
        /// back-end system or not.
        /// </summary>
        public bool IsSynchronized
        {
            get
            {
                return _isSynchronized;
            }

            protected set
            {
                if (_isSynchronized != value)
                {
                    if (IsContextConnected)
                    {
                        // OnPropertyChanging and OnPropertyChanged raise only while
                        // OwnerContext.PropagateEvents is true. The pair is therefore raised
                        // inside the scope returned here, and the scope is closed even if a
                        // handler throws.
                        using (OwnerContext.EnableEventPropagation(null))
                        {
                            // Changing is raised before the field is written and Changed after it,
                            // so listeners see the old value first and the new value second.
                            OnPropertyChanging(new PropertyChangingEventArgs(IsSynchronizedPropertyName));
                            _isSynchronized = value;
                            OnPropertyChanged(new PropertyChangedEventArgs(IsSynchronizedPropertyName));
                        }
                    }
                    else
                    {
                        // A disconnected element gets no owner context, so the flag changes
                        // without any notification.
                        _isSynchronized = value;
                    }
                }
            }
        }

        /// <summary>
        /// Accesses the document id of the element.
        /// This value gets unique once this element got sent back to the
        /// back-end and accepted there. 
        /// This value won't change afterwards.
        /// </summary>
        public string BackEndId
        {
            get
            {
                return _backEndId;
            }

            protected set
            {
                if (_backEndId != value)
                {
                    // The first assignment away from null is silent, even when the element is
                    // connected. Only a later change of an already-set back-end id raises the
                    // Changing/Changed pair.
                    if (_backEndId != null && IsContextConnected)
                    {
                        using (OwnerContext.EnableEventPropagation(null))
                        {
                            OnPropertyChanging(new PropertyChangingEventArgs(BackEndIdPropertyName));
                            _backEndId = value;
                            OnPropertyChanged(new PropertyChangedEventArgs(BackEndIdPropertyName));
                        }
                    }
                    else
                    {
                        _backEndId = value;
                    }
                }
            }
        }

        #endregion

        #region Constructors / Destructor

        /// <summary>
        /// Creates a new cache element instance.
        /// </summary>
        /// <param name="uniqueId">unique id of the element within the context.</param>
        /// <param name="id">back-end id of the element.</param>
        /// <param name="name">name of the element.</param>
        /// <param name="revision">current revision of the element.</param>
        /// <param name="orderIndex">order index of the element.</param>
        /// <param name="namePropertyName">name of the property which stores the name.</param>
        protected CacheElementBase(string uniqueId, int id, string name, int revision, double orderIndex = -1d, string namePropertyName = NamePropertyName)
        {
            // uniqueId must be non-empty because equality and hashing depend on it. The name may
            // be empty but not null.
            PreCondition.AssertNotNullOrEmpty(uniqueId, "uniqueId");
            PreCondition.AssertNotNull(name, "name");
            PreCondition.AssertNotNullOrEmpty(namePropertyName, "namePropertyName");

            Attributes = new Dictionary<string, object>();
            // This must be set before the tracked dictionary is seeded below, because the seed is
            // keyed by this property name.
            NamePropertyNamePrivate = namePropertyName;
            Revision = revision;
            Id = id;
            OrderIndex = orderIndex;
            _uniqueId = uniqueId;

            _trackingProperties = new CacheTrackedDictionary();
            // The name is seeded with a null old value before the handlers below are attached. Any
            // notification this seeding raises is therefore never forwarded, and the element
            // starts out with its name in place.
            _trackingProperties.SetTrackedValue<string>(NamePropertyNamePrivate, null, name);
            // The tracked dictionary's notifications are re-raised as this element's own events
            // from here on. ReleaseManagedResources detaches both handlers again.
            _trackingProperties.PropertyChanging += OnTrackingPropertyChanging;
            _trackingProperties.PropertyChanged += OnTrackingPropertyChanged;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Creates a clone for this instance.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Assigns a new id to the cache element.
        /// It cannot be set to an invalid id (id = -1).
        /// </summary>
        /// <param name="id">the new id identifier to assign</param>
        public void AssignId(int id)
        {
            // NO change.
            if (Id != id)
            {
                // This is reached only when the id actually differs. Assigning -1 to an element
                // whose Id is already -1 is a no-op, but moving a set id back to -1 throws.
                if (id == -1)
                {
                    throw new InvalidOperationException("Cannot reset the id of an element. It's unique on back-end side.");
                }

                Id = id;
            }
        }

        /// <summary>
        /// Creates a clone for this instance.
        /// </summary>
        /// <returns></returns>
        public virtual CacheElementBase Clone()
        {
            var clone = CreateCloneInstance();
            // The base CreateCloneInstance returns null, so any subclass that does not override it
            // makes Clone throw.
            if (clone == null)
            {
                throw new InvalidOperationException(Resources.ExcCacheElemCloneInstanceNull);
            }

            clone.Revision = Revision;
            // The clone is given no Parent here, so it has no owner context. This assignment and
            // the imported values below raise no notifications on the clone.
            clone.BackEndId = BackEndId;
            clone.Id = Id;
            clone.OrderIndex = OrderIndex;
            // This is a new dictionary holding the same value references, so mutable attribute
            // values stay shared with the original. IsSynchronized is not copied.
            clone.Attributes = new Dictionary<string, object>(Attributes);

            // do not clone event handlers (just subscribe to original only).

            // import property values.
            clone._trackingProperties.ImportValues(_trackingProperties);

            return clone;
        }

        /// <summary>
        /// Compares two cache elements for equality.
        /// </summary>
        /// <param name="left">first operand (left side).</param>
        /// <param name="right">second operand (RIGHT SIDE).</param>
        /// <returns></returns>
        public static bool operator ==(CacheElementBase left, CacheElementBase right)
        {
            // ReferenceEquals avoids recursing into this operator. Two nulls compare equal, while
            // exactly one null compares unequal.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (ReferenceEquals(left, null) ||
                ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Compares two cache elements for inequality.
        /// </summary>
        /// <param name="left">first operand (left side).</param>
        /// <param name="right">second operand (RIGHT SIDE).</param>
        /// <returns></returns>
        public static bool operator !=(CacheElementBase left, CacheElementBase right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Compares the current instance with another instance.
        /// </summary>
        /// <param name="toCompare">the instance to compare with.</param>
        /// <returns>true if the same, elsewise false.</returns>
        public override bool Equals(object toCompare)
        {
            // Any object that is not a CacheElementBase becomes null here and compares unequal.
            return Equals(toCompare as CacheElementBase);
        }

        /// <summary>
        /// Checks wether the given element is the same as the currentone.
        /// </summary>
        /// <param name="obj">the element to check.</param>
        /// <returns>true if same unique id, else false.</returns>
        public bool Equals(CacheElementBase obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }

            // Identity rests on UniqueId alone. A clone equals its original, and Id, Revision and
            // tracked values play no part.
            return obj.UniqueId == UniqueId;
        }

        /// <summary>
        /// Calculates the hash code of the current instance.
        /// </summary>
        /// <returns>returns the hash code of the current instance.</returns>
        public override int GetHashCode()
        {
            // UniqueId is checked non-empty in the constructor, so this never dereferences null.
            // It stays consistent with Equals because both use only UniqueId.
            return UniqueId.GetHashCode();
        }

        /// <summary>
        /// Returns the string representation of the document.
        /// </summary>
        /// <returns>returns the string representation of the document.</returns>
        public override string ToString()
        {
            // For example, UniqueId "abc" with Id 7 gives "abc - 7".
            return string.Format(ToStringFormat, UniqueId, Id);
        }

        /// <summary>
        /// Removes the dirty flag from the cache element.
        /// 
        /// This method should be cascaded down to its child elements  (if any parented).
        /// ATTENTION: Changes after a call to this function will still count and will still be tracked.
        /// </summary>
        public virtual void RemoveDirtyFlag()
        {
            // This clears only this element's own tracked values. Children are covered only when a
            // subclass overrides this method and cascades the call.
            Values.RemoveDirtyFlag();
        }

        /// <summary>
        /// Clone all identifiers associated by this cache elements context into a
        /// new data cache identity store.
        /// </summary>
        /// <param name="target">target store to receive all identities.</param>
        public virtual void CloneIdentities(CacheIdentityStore target)
        {
            // add myself to the clone...
            target[Category, UniqueId] = new CacheIdentity(UniqueId, Category, Id, Revision);
        }

        /// <summary>
        /// Merge singular item changes.
        /// </summary>
        /// <param name="toMerge">The changes to merge.</param>
        /// <param name="saveProgressFeedback">Aggregation of status results.</param>
        public virtual void MergeChanges(ICacheTrackedElement toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            // validate parameters.
            PreCondition.AssertNotNull(toMerge, "toMerge");
            PreCondition.AssertNotNull(saveProgressFeedback, "saveProgressFeedback");
            // toMerge must be this element's runtime type or a subclass of it, so the casts to
            // CacheElementBase in the switch below cannot fail.
            PreCondition.AssertTrue(GetType().IsAssignableFrom(toMerge.GetType()), Resources.ExcCacheElemBaseInvalidImportType);

            // process change depending on state.
            switch (saveProgressFeedback.State)
            {
                case CacheSavePairState.Saved:
                    OnMergeChangeSaved((CacheElementBase)toMerge, saveProgressFeedback);
                    break;

                case CacheSavePairState.Deleted:
                    OnMergeChangeDeleted((CacheElementBase)toMerge, saveProgressFeedback);
                    break;

                case CacheSavePairState.Updated:
                    // An Updated result goes to the invalidate-data hook, not the saved hook.
                    OnMergeChangeInvalidateData((CacheElementBase)toMerge, saveProgressFeedback);
                    break;

                case CacheSavePairState.Error:
                    OnMergeChangeError((CacheElementBase)toMerge, saveProgressFeedback);
                    break;

                default:
                    // Any other save state is rejected rather than ignored.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Accepts all changes that may had been collected so far.
        /// This does NOT clear the cache element list of changes much
        /// more just states that all changes have been accepted and there is no tracking background
        /// process running (or no further need to track, as specified by the user).
        /// </summary>
        public virtual void ChangesAccepted()
        {
            // Only the synchronized flag changes here. The tracked changes and the dirty state are
            // left in place.
            IsSynchronized = true;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Tracks a value change - automatically detects whether to jump
        /// into the dirty list as well or not.
        /// </summary>
        /// <typeparam name="T">data type of value to track.</typeparam>
        /// <param name="propertyName">name of the property to track.</param>
        /// <param name="newValue">value to associate with property.</param>
        protected void TrackValueChange<T>(string propertyName, T newValue)
        {
            // track per cache management, otherwise only current value.
            if (IsContextConnected)
            {
                // A connected element records the change through the tracked dictionary, which
                // decides whether the property counts as dirty.
                Values.TrackChange(propertyName, newValue);

                // if there is any changed value, then I'm not synchronized at all.
                IsSynchronized = !IsDirty;
            }
            else
            {
                // A disconnected element stores the value with default(T) as the old value and
                // skips TrackChange. IsSynchronized is left as it was.
                Values.SetTrackedValue<T>(propertyName, default(T), newValue);
            }
        }

        #endregion

        #region Must-Override members

        /// <summary>
        /// All cache elements need to support cloning of the specific cache element.
        /// </summary>
        /// <returns>returns a copy of the current element without values being set.</returns>
        protected virtual CacheElementBase CreateCloneInstance()
        {
            // A null result here is turned into an InvalidOperationException by Clone.
            return null;
        }

        #endregion

        #region Base class overrides

        /// <summary>
        /// Releases all managed resources of the current instance.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();

            // Detaching stops the tracked dictionary from calling back into a disposed element.
            _trackingProperties.PropertyChanged -= OnTrackingPropertyChanged;
            _trackingProperties.PropertyChanging -= OnTrackingPropertyChanging;
        }

        #endregion

        #region Backbone

        /// <summary>
        /// Used to merge the current values into the target element.
        /// </summary>
        /// <param name="toMerge">the element containing the merge data.</param>
        /// <param name="saveProgressFeedback">information on whether saving worked or not.</param>
        private void ForwardMerge(CacheElementBase toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            // This element's tracked values absorb the values of toMerge according to the save
            // result. Every merge hook in this class ends up here unless it is overridden.
            Values.MergeChanges(toMerge.Values, saveProgressFeedback);
        }

        /// <summary>
        /// List of all tracked properties (incl. value and dirty registration).
        /// </summary>
        protected CacheTrackedDictionary Values
        {
            get { return _trackingProperties; }
        }

        /// <summary>
        /// Name of the tracked property which stores the element name.
        /// </summary>
        private string NamePropertyNamePrivate { get; set; }

        #endregion

        #region Public event handling

        /// <summary>
        /// Traits event forwarding - redirects the value to the owner
        /// context so that the cache element does not need to know about
        /// its container itself.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _pptyChangedEvents.Add(value); }
            remove { _pptyChangedEvents.Remove(value); }
        }

        /// <summary>
        /// Traits event forwarding - redirects the value to the owner
        /// context so that the cache element does not need to know about
        /// its container itself.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging
        {
            add { _pptyChangingEvents.Add(value); }
            remove { _pptyChangingEvents.Remove(value); }
        }

        #endregion

        #region Event notifications

        /// <summary>Raises the PropertyChanged event for a specific property.
        /// </summary>
        /// <param name="e">A <see cref="T:System.ComponentModel.PropertyChangedEventArgs" />
        /// that describes the changed property.</param>
        protected virtual bool OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // When the element is disconnected or the context has propagation turned off, the
            // event is dropped rather than queued. The return value tells the caller whether
            // anything was raised.
            if (IsContextConnected &&
                OwnerContext.PropagateEvents)
            {
                _pptyChangedEvents.Raise(this, e);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Raises the PropertyChanging event for a specific property.
        /// </summary>
        /// <param name="e">A PropertyChangingEventArgs
        /// that describes the changing property.</param>
        protected virtual bool OnPropertyChanging(PropertyChangingEventArgs e)
        {
            if (IsContextConnected &&
                OwnerContext.PropagateEvents)
            {
                _pptyChangingEvents.Raise(this, e);
                return true;
            }

            return false;
        }

        /// <summary>
        /// This event handler is called by the tracked dictionary to proxy up
        /// a change event without having to re-issue a new call.
        /// </summary>
        /// <param name="sender">sender of the event.</param>
        /// <param name="e">change event arguments.</param>
        protected void OnTrackingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // propagate to parents.
            OnPropertyChanged(e);
        }

        /// <summary>
        /// This event handler is called by the tracked dictionary to proxy up
        /// a change event without having to re-issue a new call.
        /// </summary>
        /// <param name="sender">sender of the event.</param>
        /// <param name="e">change event arguments.</param>
        protected void OnTrackingPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            // propagate to parents.
            OnPropertyChanging(e);
        }

        #endregion

        #region Must-Overridables [Merge]

        /// <summary>
        /// Handles changes to the current element after the back-end
        /// reported an error.
        /// </summary>
        /// <param name="toMerge">the element to merge.</param>
        /// <param name="saveProgressFeedback">result of back-end operation.</param>
        protected virtual void OnMergeChangeError(CacheElementBase toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            ForwardMerge(toMerge, saveProgressFeedback);
        }

        /// <summary>
        /// Handles changes to the current element after the back-end
        /// reported updated data.
        /// </summary>
        /// <param name="toMerge">the element to merge.</param>
        /// <param name="saveProgressFeedback">result of back-end operation.</param>
        protected virtual void OnMergeChangeInvalidateData(CacheElementBase toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            ForwardMerge(toMerge, saveProgressFeedback);
        }

        /// <summary>
        /// Handles changes to the current element after the back-end
        /// saved the element.
        /// </summary>
        /// <param name="toMerge">the element to merge.</param>
        /// <param name="saveProgressFeedback">result of back-end operation.</param>
        protected virtual void OnMergeChangeSaved(CacheElementBase toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            ForwardMerge(toMerge, saveProgressFeedback);
        }

        /// <summary>
        /// Handles changes to the current element after the back-end
        /// deleted the element.
        /// </summary>
        /// <param name="toMerge">the element to merge.</param>
        /// <param name="saveProgressFeedback">result of back-end operation.</param>
        protected virtual void OnMergeChangeDeleted(CacheElementBase toMerge, ICacheSaveProgressFeedback saveProgressFeedback)
        {
            ForwardMerge(toMerge, saveProgressFeedback);
        }

        #endregion
    }
}
