/*
 * Exposes the cached members of projects as data objects. Each read enters a data access section
 * for the given chain, uses the section's current project and wraps each cached member in a new
 * MemberDataObject. The parameterless GetAll builds one entry per cached project, keyed by a
 * one-element chain holding the project id. Insert returns null and Update does nothing, so
 * members cannot be created or moved through this class.
 */
using System.Collections.Generic;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Generic.Cache;

namespace ScrumTable.DL.Data.Generic
{
    internal class MemberDataAccessObject : DataAccessObjectBase
    {
        internal MemberDataAccessObject(GenericDataContextBase context) : base(context) { }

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

            using (DataAccessSection section = EnterDataAccessSection(parentIdChain))
            {
                // With no current project the result is an empty array rather than null.
                return section.CurrentProject == null ? new IDataObject[0] : section.CurrentProject.Members.Convert<IDataObject, CacheMember>(InitMemberObject);
            }
        }

        public override IEnumerable<KeyValuePair<ValueChain<string>, ICollection<IDataObject>>> GetAll()
        {
            IDictionary<ValueChain<string>, ICollection<IDataObject>> memberMap = new Dictionary<ValueChain<string>, ICollection<IDataObject>>();
            using (DataAccessSection section = EnterDataAccessSection())
            {
                foreach (CacheProject project in section.Connection.DataCache.Projects)
                {
                    // A chain made only of the project id is enough for the chain-based GetAll to
                    // select that project as current.
                    ValueChain<string> projectUniqueIdChain = new ValueChain<string>(project.UniqueId);
                    memberMap[projectUniqueIdChain] = GetAll(projectUniqueIdChain);
                }
            }
            return memberMap;
        }

        public override IDataObject GetById(ValueChain<string> parentIdChain, string id)
        {
            using (DataAccessSection section = EnterDataAccessSection(parentIdChain))
            {
                if (section.CurrentProject == null) return null;

                // The search covers only the members of the current project, and null is returned
                // when the id matches none of them.
                CacheMember member = section.CurrentProject.Members.TryGetById(id);
                if (member != null) return InitMemberObject(member);
            }
            return null;
        }

        private MemberDataObject InitMemberObject(CacheMember member)
        {
            return new MemberDataObject(this, member);
        }
    }
}
