/*
 * Data object for user stories built on a cached work item. The constructor adds read-write
 * mappings for description, assignee chain, name, ranking, state and story points on top of the
 * custom-field mappings registered by the base. Typed fields use work item properties, while
 * ranking and story points are read and written through the work item's indexer by their schema
 * mapped names. OrderIndex derives from the ranking value.
 */
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Schema;
using ScrumTable.DL.Data.Schema.ScrumTableV1;

namespace ScrumTable.DL.Data.Generic
{
    internal class UserStoryDataObject : WorkItemDataObjectBase<UserStorySchema>
    {
        #region properties
        /// <summary>
        /// Null ranking gives 0.0; otherwise the boxed value is unboxed as double, so a ranking of
        /// 3.5 orders at 3.5, and a ranking boxed as any other type throws InvalidCastException.
        /// </summary>
        public override double OrderIndex
        {
            get { if (this[ScrumTableSchema.UserStorySchema.Ranking] == null) return 0.0; ; return (double)this[ScrumTableSchema.UserStorySchema.Ranking]; }
        }

        protected sealed override UserStorySchema TypedSchema
        {
            get { return (ScrumTableSchema.UserStorySchema); }
        }
        #endregion properties

        #region con-/destructors
        internal UserStoryDataObject(DataAccessObjectBase parent, CacheWorkItem userStory) : base(parent, userStory)
        {
            // Added after the base constructor, which has already registered every custom schema.
            NameSchemaMappings.Add(TypedSchema.Description, GetDescription, SetDescription);
            NameSchemaMappings.Add(TypedSchema.MemberId, GetMemberId, SetMemberId);
            NameSchemaMappings.Add(TypedSchema.Name, GetName, SetName);
            NameSchemaMappings.Add(TypedSchema.Ranking, GetRanking, SetRanking);
            NameSchemaMappings.Add(TypedSchema.State, GetState, SetState);
            NameSchemaMappings.Add(TypedSchema.StoryPoints, GetStoryPoints, SetStoryPoints);
        }
        #endregion con-/destructors

        #region methods
        private object GetDescription(SchemaBase schema)
        {
            return WorkItem.Description;
        }
        private void SetDescription(SchemaBase schema, object value)
        {
            // Setters cast without checks because the indexer runs the read-only, type,
            // allowed-value and length checks before calling them.
            WorkItem.Description = (string)value;
        }
        private object GetMemberId(SchemaBase schema)
        {
            return WorkItem.AssignedToMemberChain;
        }
        private void SetMemberId(SchemaBase schema, object value)
        {
            // The assignee is stored as a member ID chain, not a single ID.
            WorkItem.AssignedToMemberChain = (ValueChain<string>)value;
        }
        private object GetName(SchemaBase schema)
        {
            return WorkItem.Name;
        }
        private void SetName(SchemaBase schema, object value)
        {
            WorkItem.Name = (string)value;
        }
        private object GetRanking(SchemaBase schema)
        {
            // Ranking has no typed work item property, so it is read through the indexer using the
            // schema's mapped backend name.
            return WorkItem[ScrumTableSchema.UserStorySchema.Ranking.SchemaMappedName];
        }
        private void SetRanking(SchemaBase schema, object value)
        {
            WorkItem[ScrumTableSchema.UserStorySchema.Ranking.SchemaMappedName] = value;
        }
        private object GetState(SchemaBase schema)
        {
            return WorkItem.State;
        }
        private void SetState(SchemaBase schema, object value)
        {
            WorkItem.State = (string)value;
        }
        private object GetStoryPoints(SchemaBase schema)
        {
            return WorkItem[ScrumTableSchema.UserStorySchema.StoryPoints.SchemaMappedName];
        }
        /// <summary>
        /// Story points use the same indexer path as ranking, keyed by the mapped name.
        /// </summary>
        private void SetStoryPoints(SchemaBase schema, object value)
        {
            WorkItem[ScrumTableSchema.UserStorySchema.StoryPoints.SchemaMappedName] = value;
        }
        #endregion methods
    }
}
