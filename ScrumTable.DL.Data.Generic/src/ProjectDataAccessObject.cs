/*
 * Gives read-only access to cached projects as data objects: Insert returns null and Update does
 * nothing. Each read runs inside an EnterDataAccessSection using block and wraps every
 * CacheProject in a new ProjectDataObject.
 */
namespace ScrumTable.DL.Data.Generic
{
    using System;
    using System.Collections.Generic;
    using Cache;
    using Common;
    using ScrumTable.Common;
    using ScrumTable.Common.Collections;

    internal class ProjectDataAccessObject : DataAccessObjectBase
    {
        internal ProjectDataAccessObject(GenericDataContextBase context)
            : base(context)
        {
        }

        public override IDataObject Insert(ValueChain<string> parentIdChain)
        {
            return null;
        }

        public override void Update(ValueChain<string> parentIdChain, IDataObject toMove, ValueChain<string> newParentIdChain)
        {
        }

        public override ICollection<IDataObject> GetAll(ValueChain<string> parentIdChain)
        {
            PreCondition.AssertNotNull(parentIdChain, "parentIdChain");
            using (var cde = EnterDataAccessSection())
            {
                // parentIdChain must be non-null but is not otherwise used, so every cached
                // project is returned whatever chain is passed.
                return cde.Connection.DataCache.Projects.Convert<IDataObject, CacheProject>(InitProjectObject);
            }
        }

        public override IEnumerable<KeyValuePair<ValueChain<string>, ICollection<IDataObject>>> GetAll()
        {
            // Returns one pair whose key is the empty chain, holding all projects, because
            // projects sit at the top level.
            KeyValuePair<ValueChain<string>, ICollection<IDataObject>>[] result = new[] { new KeyValuePair<ValueChain<string>, ICollection<IDataObject>>(ValueChain<string>.Empty, this.GetAll(ValueChain<string>.Empty)) };
            return result;
        }

        public override IDataObject GetById(ValueChain<string> parentIdChain, string id)
        {
            using (var cde = EnterDataAccessSection())
            {
                // parentIdChain is ignored here. An unknown id falls through to return null.
                var proj = cde.Connection.DataCache.Projects.TryGetById(id);
                if (proj != null)
                {
                    return InitProjectObject(proj);
                }
            }

            return null;
        }

        /// <summary>
        /// Each call builds a new wrapper, so two lookups of the same project give distinct objects
        /// over the same cache element.
        /// </summary>
        private ProjectDataObject InitProjectObject(CacheProject project)
        {
            return new ProjectDataObject(this, project);
        }
    }
}
