using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Generic.Cache;

namespace ScrumTable.DL.Data.Generic
{
    /// <summary>
    /// Reads elements that belong to a project (its iterations, teams, reports, types) or to an
    /// element of it (the transitions and fields of a type): they are found below the chain of
    /// their owner and cannot be inserted or moved.
    /// </summary>
    internal abstract class ProjectElementDataAccessObjectBase<T> : DataAccessObjectBase where T : class, ICacheElement
    {
        protected ProjectElementDataAccessObjectBase(GenericDataContextBase context)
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

            using (DataAccessSection section = EnterDataAccessSection(parentIdChain))
            {
                return (section.CurrentProject == null)
                    ? new IDataObject[0]
                    : GetElements(section.CurrentProject, parentIdChain).Select(CreateDataObject).ToList();
            }
        }

        public override IEnumerable<KeyValuePair<ValueChain<string>, ICollection<IDataObject>>> GetAll()
        {
            IDictionary<ValueChain<string>, ICollection<IDataObject>> all = new Dictionary<ValueChain<string>, ICollection<IDataObject>>();
            using (DataAccessSection section = EnterDataAccessSection())
            {
                foreach (CacheProject project in section.Connection.DataCache.Projects)
                {
                    foreach (ValueChain<string> ownerChain in GetOwnerChains(project))
                    {
                        FillLevel(all, ownerChain.ToArray());
                    }
                }
            }
            return all;
        }

        public override IDataObject GetById(ValueChain<string> parentIdChain, string id)
        {
            return GetAll(parentIdChain).FirstOrDefault(dataObject => dataObject.Id == id);
        }

        /// <summary>
        /// The chains of the owners of the elements in the project; the project itself by default.
        /// </summary>
        protected virtual IEnumerable<ValueChain<string>> GetOwnerChains(CacheProject project)
        {
            return new[] { new ValueChain<string>(project.UniqueId) };
        }

        protected abstract IEnumerable<T> GetElements(CacheProject project, ValueChain<string> parentIdChain);

        protected abstract IDataObject CreateDataObject(T element);
    }
}
