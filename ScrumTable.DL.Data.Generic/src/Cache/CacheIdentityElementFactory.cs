using System;
using ScrumTable.Common;

namespace ScrumTable.DL.Data.Generic.Cache
{
    /// <summary>
    /// Creates cache elements whose unique ids come from an identity store: an element whose
    /// back-end id the store knows gets the unique id stored for it, any other one a new id.
    /// </summary>
    public class CacheIdentityElementFactory : CacheElementFactory
    {
        private readonly CacheIdentityStore _identities;
        private readonly Func<string> _idGenerator;

        public CacheIdentityElementFactory(CacheIdentityStore identities, Func<string> idGenerator)
        {
            PreCondition.AssertNotNull(identities, "identities");
            PreCondition.AssertNotNull(idGenerator, "idGenerator");

            _identities = identities;
            _idGenerator = idGenerator;
        }

        protected override string ToUniqueId<T>(int id)
        {
            ICacheIdentity identity = _identities.GetByType<T>(id);
            return (identity != null) ? identity.UniqueId : _idGenerator();
        }
    }
}
