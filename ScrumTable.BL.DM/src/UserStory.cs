/*
 * Models a user story work item that owns lazily created collections of its tasks and bugs, taken
 * from task and bug storage. It exposes story points from its data object and maps its name,
 * description, member, ranking and state to user story schema entries. A state change must also
 * satisfy the transition rules of the project's user story type.
 */
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.BL.DM.DataManagement
{
	public class UserStory : ScrumItemBase
	{
		#region Fields

		private DomainCollection<Task> _tasks;
		private DomainCollection<Bug> _bugs;
		#endregion
		#region Properties

		/// <summary>Gets a collection of Tasks associated with this UserStory</summary>
		public DomainCollection<Task> Tasks
		{
			get
			{
				// The collection is created on first access and cached until ResetChildCollections
				// clears the field.
				if (_tasks == null)
					_tasks = new DomainCollection<Task>(false, Context, this, ContextInternal.Data.Storage[Schema.TaskSchema]);
				return _tasks;
			}
		}
		/// <summary>Gets a collection of Bugs associated with this UserStory</summary>
		public DomainCollection<Bug> Bugs
		{
			get
			{
				if (_bugs == null)
					_bugs = new DomainCollection<Bug>(false, Context, this, ContextInternal.Data.Storage[Schema.BugSchema]);
				return _bugs;
			}
		}
		public double? StoryPoints
		{
            // As with task estimates, the stored value must be a boxed double for the unboxing
            // cast to succeed.
            get { return DataObject.GetData(Schema.UserStorySchema.StoryPoints, data => (double?)(double)data); }
            set { SetDataWithUndoAction(Schema.UserStorySchema.StoryPoints, value); }
		}
		public override ScrumItemType ItemType
		{
			get { return ParentProject.Types.UserStoryType; }
		}
		/// <summary>Gets the <see cref="IDomainCollection"/> that is the owner of this item</summary>
		internal override IDomainCollection ParentCollection
		{
			get { return Parent.SearchCollection<UserStory>(); }
		}
		internal override System.Collections.ICollection ChildCollections
		{
			get
			{
				// Reading Tasks and Bugs here builds them if they do not exist yet, and they are
				// placed after the base class's child collections.
				return new System.Collections.ArrayList(base.ChildCollections) { Tasks, Bugs };
			}
		}
        protected override SchemaBase DomainSchema
        {
            get { return Schema.UserStorySchema; }
        }
        protected override SchemaBase NameSchema
        {
            get { return Schema.UserStorySchema.Name; }
        }
        protected override SchemaBase DescriptionSchema
        {
            get { return Schema.UserStorySchema.Description; }
        }
        protected override SchemaBase AssignedMemberSchema
        {
            get { return Schema.UserStorySchema.MemberId; }
        }
        protected override SchemaBase RankingSchema
        {
            get { return Schema.UserStorySchema.Ranking; }
        }
        protected override SchemaBase StateSchema
        {
            get { return Schema.UserStorySchema.State; }
        }

        #endregion

		public override bool CanChangeState(ScrumState newState)
		{
			return base.CanChangeState(newState) && ParentProject.Types.UserStoryType.CanChangeState(State, newState);
		}
		#region DomainBase Members

		protected override void ResetChildCollections()
		{
			// The base reset runs first, so any collections it owns are dropped along with Tasks
			// and Bugs, and the next access rebuilds both.
			base.ResetChildCollections();
			_tasks = null;
			_bugs = null;
		}

		protected override void InitializeMappings()
		{
			base.InitializeMappings();
			PropertySchemaMappings.Add(Schema.UserStorySchema.StoryPoints, "StoryPoints", true);
		}
		#endregion
	}
}
