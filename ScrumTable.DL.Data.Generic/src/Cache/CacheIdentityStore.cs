using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;

namespace ScrumTable.DL.Data.Generic.Cache
{
    /// <summary>
    /// The ids of an element at a point in time.
    /// </summary>
    public class CacheIdentity : ICacheIdentity
    {
        public CacheIdentity(string uniqueId, string category, int id, int revision)
        {
            PreCondition.AssertNotNullOrEmpty(uniqueId, "uniqueId");

            UniqueId = uniqueId;
            Category = category;
            Id = id;
            Revision = revision;
        }

        public string UniqueId { get; private set; }

        public string Category { get; private set; }

        public int Id { get; private set; }

        public int Revision { get; private set; }

        public bool HasId
        {
            get { return Id != -1; }
        }
    }

    /// <summary>
    /// The ids of the elements of a project when its changes were taken, by category and unique id.
    /// </summary>
    public class CacheIdentityStore
    {
        private readonly Dictionary<string, Dictionary<string, ICacheIdentity>> _identities = new Dictionary<string, Dictionary<string, ICacheIdentity>>();

        /// <summary>
        /// A copy of the store that can be changed without changing this one.
        /// </summary>
        public CacheIdentityStore ToWriteable()
        {
            CacheIdentityStore copy = new CacheIdentityStore();
            foreach (KeyValuePair<string, Dictionary<string, ICacheIdentity>> category in _identities)
            {
                copy._identities[category.Key] = new Dictionary<string, ICacheIdentity>(category.Value);
            }
            return copy;
        }

        /// <summary>
        /// Stores the identity under the given unique id, in the category it names.
        /// </summary>
        public void SetByType(string uniqueId, ICacheIdentity identity)
        {
            PreCondition.AssertNotNull(identity, "identity");
            this[identity.Category, uniqueId] = identity;
        }

        /// <summary>
        /// Whether an element of type T with the given back-end id is known.
        /// </summary>
        public bool ContainsKey<T>(int id)
        {
            return GetByType<T>(id) != null;
        }

        /// <summary>
        /// The identity of the element of type T with the given back-end id, or null.
        /// </summary>
        public ICacheIdentity GetByType<T>(int id)
        {
            return GetAllByType<T>().FirstOrDefault(identity => identity.Id == id);
        }

        /// <summary>
        /// The identities of all elements of type T.
        /// </summary>
        public IEnumerable<ICacheIdentity> GetAllByType<T>()
        {
            Dictionary<string, ICacheIdentity> byUniqueId;
            return _identities.TryGetValue(CacheElementFactory.GetCategoryByType(typeof(T)), out byUniqueId)
                ? byUniqueId.Values.ToList()
                : new List<ICacheIdentity>();
        }

        public ICacheIdentity this[string category, string uniqueId]
        {
            get
            {
                Dictionary<string, ICacheIdentity> byUniqueId;
                ICacheIdentity identity;
                return (_identities.TryGetValue(category, out byUniqueId) && byUniqueId.TryGetValue(uniqueId, out identity)) ? identity : null;
            }
            set
            {
                Dictionary<string, ICacheIdentity> byUniqueId;
                if (!_identities.TryGetValue(category, out byUniqueId))
                {
                    byUniqueId = new Dictionary<string, ICacheIdentity>();
                    _identities[category] = byUniqueId;
                }
                byUniqueId[uniqueId] = value;
            }
        }

    }
}
