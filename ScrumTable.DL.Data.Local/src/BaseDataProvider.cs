/*
 * Builds the fixed, project-independent definitions of three work item types (user story, task and
 * bug) from the schema held by a CacheContext. The constructor does all the work. It asks the
 * context's element factory for one field definition per schema field. It then bundles each type's
 * fields with a workflow whose transitions come from that type's state field values. The results
 * are exposed through read-only properties, and the member list given to the constructor also
 * supplies the allowed values of each type's member id field.
 */
using System;
using System.Collections.Generic;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Data;
using ScrumTable.DL.Data.Generic;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Schema.ScrumTableV1;

namespace ScrumTable.DL.Data.Local {

	/// <summary>
	/// Provides the project independent work item type definitions.
	/// </summary>
	public class BaseDataProvider: IBaseDataProvider {

		#region private data

		/// <summary>
		/// Field definitions kept per type; each is created once in the constructor and reused when
		/// the matching work item type is assembled.
		/// </summary>
		private readonly CacheFieldDefinition _userStoryNameField;
		private readonly CacheFieldDefinition _userStoryDescriptionField;
		private readonly CacheFieldDefinition _userStoryRankingField;
		private readonly CacheFieldDefinition _userStoryStoryPointsField;
		private readonly CacheFieldDefinition _userStoryStateField;
		private readonly CacheFieldDefinition _userStoryMemberIdField;
		private readonly CacheFieldDefinition _taskNameField;
		private readonly CacheFieldDefinition _taskDescriptionField;
		private readonly CacheFieldDefinition _taskEstimateField;
		private readonly CacheFieldDefinition _taskPriorityField;
		private readonly CacheFieldDefinition _taskStackRankField;
		private readonly CacheFieldDefinition _taskRemainingWorkField;
		private readonly CacheFieldDefinition _taskStateField;
		private readonly CacheFieldDefinition _taskMemberIdField;
		private readonly CacheFieldDefinition _taskCompletedWorkField;
		private readonly CacheFieldDefinition _bugNameField;
		private readonly CacheFieldDefinition _bugDescriptionField;
		private readonly CacheFieldDefinition _bugSeverityField;
		private readonly CacheFieldDefinition _bugStackRankField;
		private readonly CacheFieldDefinition _bugStateField;
		private readonly CacheFieldDefinition _bugMemberIdField;

		#endregion
		#region public properties

		/// <summary>
		/// Builds a new array on every call, in the order task, user story, bug; the types in it
		/// are the instances created in the constructor.
		/// </summary>
		public IEnumerable<CacheWorkItemType> WorkItemTypes {
			get {
				return new[] { TaskType, UserStoryType, BugType };
			}
		}

		public CacheWorkItemType UserStoryType {
			get;
			private set;
		}

		public CacheWorkItemType TaskType {
			get;
			private set;
		}

		public CacheWorkItemType BugType {
			get;
			private set;
		}

		/// <summary>
		/// The members passed to the constructor, stored as given; their reference names fill the
		/// allowed values of the member id fields.
		/// </summary>
		public IEnumerable<CacheMember> Members {
			get;
			private set;
		}

		#endregion
		#region constructors

		/// <summary>
		/// Creates new <see cref="BaseDataProvider"/> instance with specified <paramref name="context"/>.
		/// </summary>
		public BaseDataProvider(CacheContext context, IEnumerable<CacheMember> members) {
			// Both arguments are checked before any use, since the factory, the schema and the
			// member names are all read from them below.
			PreCondition.AssertNotNull(context, "context");
			PreCondition.AssertNotNull(members, "members");

			CacheElementFactory ef = context.ElementFactory;
			ScrumTableV1Schema schema = context.Schema;
				
			Members = members;
			
			// The first argument of each field definition is grouped by type: user story fields
			// use 0 to 6, task fields 10 to 18 and bug fields 20 to 25.
			_userStoryNameField	= ef.CreateFieldDefinition(0,schema.UserStorySchema.Name.SchemaDisplayName, schema.UserStorySchema.Name, DataType.String);
			_userStoryDescriptionField = ef.CreateFieldDefinition(1, schema.UserStorySchema.Description.SchemaDisplayName, schema.UserStorySchema.Description, DataType.String);
			// The state field lists its allowed values and a default of "Active"; these same
			// values later drive the workflow transitions for the type.
			_userStoryStateField = ef.CreateFieldDefinition(3, schema.UserStorySchema.State.SchemaDisplayName, schema.UserStorySchema.State, DataType.String, new[] { "Active", "InProgress", "Resolved", "Closed" }, "Active");
			// Allowed member ids are the ReferenceName of each member, so an empty member list
			// gives no allowed member ids.
			_userStoryMemberIdField = ef.CreateFieldDefinition(4, schema.UserStorySchema.MemberId.SchemaDisplayName, schema.UserStorySchema.MemberId, DataType.String, Members.ToArray(m => m.ReferenceName));
			_userStoryRankingField	= ef.CreateFieldDefinition(5,schema.UserStorySchema.Ranking.SchemaDisplayName, schema.UserStorySchema.Ranking, DataType.Decimal);
			_userStoryStoryPointsField = ef.CreateFieldDefinition(6, schema.UserStorySchema.StoryPoints.SchemaDisplayName, schema.UserStorySchema.StoryPoints, DataType.Decimal);

			_taskNameField = ef.CreateFieldDefinition(10, schema.TaskSchema.Name.SchemaDisplayName, schema.TaskSchema.Name, DataType.String);
			_taskDescriptionField = ef.CreateFieldDefinition(11, schema.TaskSchema.Description.SchemaDisplayName, schema.TaskSchema.Description, DataType.String);
			_taskStateField	= ef.CreateFieldDefinition(12,schema.TaskSchema.State.SchemaDisplayName, schema.TaskSchema.State, DataType.String, new[] { "Active", "InProgress", "Closed" }, "Active");
			_taskMemberIdField	= ef.CreateFieldDefinition(13,schema.TaskSchema.MemberId.SchemaDisplayName, schema.TaskSchema.MemberId,DataType.String,	Members.ToArray(m => m.ReferenceName));
			_taskEstimateField = ef.CreateFieldDefinition(14, schema.TaskSchema.Estimate.SchemaDisplayName, schema.TaskSchema.Estimate, DataType.Decimal);
			// Priority is an integer limited to 1 through 4, defaulting to 2.
			_taskPriorityField	= ef.CreateFieldDefinition(15,schema.TaskSchema.Priority.SchemaDisplayName, schema.TaskSchema.Priority,DataType.Integer,	new object[]{1,2,3,4},2);
			_taskStackRankField	= ef.CreateFieldDefinition(16,schema.TaskSchema.Ranking.SchemaDisplayName, schema.TaskSchema.Ranking,DataType.Decimal);
			_taskRemainingWorkField = ef.CreateFieldDefinition(17, schema.TaskSchema.RemainingWork.SchemaDisplayName, schema.TaskSchema.RemainingWork, DataType.Decimal);
			_taskCompletedWorkField = ef.CreateFieldDefinition(18, schema.TaskSchema.CompletedWork.SchemaDisplayName, schema.TaskSchema.CompletedWork, DataType.Decimal);
			
			_bugNameField = ef.CreateFieldDefinition(20, schema.BugSchema.Name.SchemaDisplayName, schema.BugSchema.Name, DataType.String);
			// Unlike the user story and task descriptions, the bug description is typed as XmlData
			// rather than String.
			_bugDescriptionField = ef.CreateFieldDefinition(21, schema.BugSchema.Description.SchemaDisplayName, schema.BugSchema.Description, DataType.XmlData);
			_bugStateField	= ef.CreateFieldDefinition(22,schema.BugSchema.State.SchemaDisplayName, schema.BugSchema.State, DataType.String, new[] { "Active", "InProgress", "Resolved", "Closed" }, "Active");
			_bugMemberIdField = ef.CreateFieldDefinition(23, schema.BugSchema.MemberId.SchemaDisplayName, schema.BugSchema.MemberId,DataType.String,Members.ToArray(m => m.ReferenceName));
			// Severity allows Critical, High, Medium or Low and defaults to Medium.
			_bugSeverityField = ef.CreateFieldDefinition(24, schema.BugSchema.Severity.SchemaDisplayName, schema.BugSchema.Severity,DataType.String, new[] { "Critical","High","Medium","Low" }, "Medium");
			_bugStackRankField	= ef.CreateFieldDefinition(25,schema.BugSchema.Ranking.SchemaDisplayName, schema.BugSchema.Ranking,DataType.Decimal);

			// Each type's state field must exist before this point, because the workflow
			// transitions are built from that field's AllowedValues.
			UserStoryType = ef.CreateWorkItemType(schema.UserStorySchema.SchemaMappedName, schema.UserStorySchema, 
				new[] { _userStoryNameField, _userStoryDescriptionField, _userStoryRankingField, _userStoryStoryPointsField,_userStoryStateField,_userStoryMemberIdField },
				ef.CreateWorkflow(ef.CreateTransitions(_userStoryStateField.AllowedValues), schema.UserStorySchema.State)
			);

			TaskType = ef.CreateWorkItemType(schema.TaskSchema.SchemaMappedName, schema.TaskSchema, 
				new[] { _taskNameField, _taskDescriptionField, _taskEstimateField, _taskPriorityField,_taskStackRankField,_taskRemainingWorkField,_taskStateField,_taskMemberIdField, _taskCompletedWorkField },
				ef.CreateWorkflow(ef.CreateTransitions(_taskStateField.AllowedValues), schema.TaskSchema.State)
			);

			// Only the bug workflow passes the extra true argument to CreateWorkflow; the other
			// two types omit it.
			BugType = ef.CreateWorkItemType(schema.BugSchema.SchemaMappedName, schema.BugSchema, 
				new[] { _bugNameField, _bugDescriptionField, _bugSeverityField, _bugStackRankField,_bugStateField,_bugMemberIdField },
				ef.CreateWorkflow(ef.CreateTransitions(_bugStateField.AllowedValues), schema.BugSchema.State, true)
			);
		}

		#endregion
	}
}
