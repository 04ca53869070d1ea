/*
 * Models a task work item. Its numeric fields are read from and written to the underlying data
 * object through task schema entries. The schema overrides tell the base item which entries hold
 * the name, description, member, ranking and state. A state change must also pass the transition
 * rules of the project's task type.
 */
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.BL.DM.DataManagement
{
	public class Task : ScrumItemBase
	{
		#region Properties

		public double? Estimate
		{
            // The converter unboxes the stored value as double before widening it to double?, so
            // the stored object must be a boxed double. A boxed int would throw
            // InvalidCastException.
            get { return DataObject.GetData(Schema.TaskSchema.Estimate, data => (double?)(double)data); }
			set { SetDataWithUndoAction(Schema.TaskSchema.Estimate, value); }
		}
		public double? RemainingWork
		{
            get { return DataObject.GetData(Schema.TaskSchema.RemainingWork, data => (double?)(double)data); }
			set { SetDataWithUndoAction(Schema.TaskSchema.RemainingWork, value); }
		}
		public double? CompletedWork
		{
            get { return DataObject.GetData(Schema.TaskSchema.CompletedWork, data => (double?)(double)data); }
			set { SetDataWithUndoAction(Schema.TaskSchema.CompletedWork, value); }
		}
		public int Priority
		{
			get { return DataObject.GetData<int>(Schema.TaskSchema.Priority); }
			set { SetDataWithUndoAction(Schema.TaskSchema.Priority, value); }
		}
		public override ScrumItemType ItemType
		{
			get { return ParentProject.Types.TaskType; }
		}
		/// <summary>Gets the <see cref="IDomainCollection"/> that is the owner of this item</summary>
		internal override IDomainCollection ParentCollection
		{
			get { return Parent.SearchCollection<Task>(); }
        }
        protected override SchemaBase DomainSchema
        {
            get { return Schema.TaskSchema; }
        }
        protected override SchemaBase NameSchema
        {
            get { return Schema.TaskSchema.Name; }
        }
        protected override SchemaBase DescriptionSchema
        {
            get { return Schema.TaskSchema.Description; }
        }
        protected override SchemaBase AssignedMemberSchema
        {
            get { return Schema.TaskSchema.MemberId; }
        }
        protected override SchemaBase RankingSchema
        {
            get { return Schema.TaskSchema.Ranking; }
        }
        protected override SchemaBase StateSchema
        {
            get { return Schema.TaskSchema.State; }
        }

		#endregion

		public override bool CanChangeState(ScrumState newState)
		{
			// Both checks must pass: first the base check, then the task type's CanChangeState.
			// That second check rejects null or unknown states, accepts an unchanged state, and
			// otherwise needs a Transition from the current State to newState.
			return base.CanChangeState(newState) && ParentProject.Types.TaskType.CanChangeState(State, newState);
		}
		#region DomainBase Members
		protected override void InitializeMappings()
		{
			// Base mappings are registered first, so the four task properties are added on top of
			// them.
			base.InitializeMappings();
			
			PropertySchemaMappings.Add(Schema.TaskSchema.Priority, "Priority", true);
			PropertySchemaMappings.Add(Schema.TaskSchema.RemainingWork, "RemainingWork", true);
			PropertySchemaMappings.Add(Schema.TaskSchema.CompletedWork, "CompletedWork", true);
			PropertySchemaMappings.Add(Schema.TaskSchema.Estimate, "Estimate", true);
		}
		#endregion
	}
}
