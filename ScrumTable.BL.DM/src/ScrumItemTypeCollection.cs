/*
 * Exposes a project's task, bug and user story item types by looking each one up through
 * TryGetByName with the mapped name of its schema. Every property access repeats the lookup
 * instead of caching the result.
 */
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.BL.DM.DataManagement
{
	public class ScrumItemTypeCollection : DomainCollection<ScrumItemType>
	{
		#region Properties

		public ScrumItemType TaskType
		{
			get { return TryGetByName(ContextInternal.Schema.TaskSchema.SchemaMappedName); }
		}
		public ScrumItemType BugType
		{
			get { return TryGetByName(ContextInternal.Schema.BugSchema.SchemaMappedName); }
		}
		public ScrumItemType UserStoryType
		{
			get { return TryGetByName(ContextInternal.Schema.UserStorySchema.SchemaMappedName); }
		}
		#endregion

		#region Constructor

		protected internal ScrumItemTypeCollection(IDomainContext context, Project parent, IDataAccessObject data)
            : base(true, context, parent, data)
        {
        }

    	#endregion
	}
}
