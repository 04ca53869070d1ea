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
