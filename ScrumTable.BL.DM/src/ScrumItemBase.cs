using System;
using System.Collections;
using ScrumTable.BL.DM.Properties;
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.BL.DM.DataManagement
{
    /// <summary>
    /// A user story, task or bug: its name, description, ranking, the member it is assigned to,
    /// its attachments, and its state, which moves as the workflow of its type allows.
    /// </summary>
    public abstract class ScrumItemBase : DomainBase, IScrumItem
    {
        private DomainCollection<Attachment> _attachments;

        /// <summary>
        /// A field's value by the field's name; the assigned member is read and written by the
        /// member's name, as the item's back shows and offers it.
        /// </summary>
        public object this[string name]
        {
            get
            {
                SchemaBase schema = GetSchema(name);
                if (schema == AssignedMemberSchema)
                {
                    Member member = AssignedMember;
                    return (member == null) ? null : member.Name;
                }
                return DataObject[schema.SchemaName];
            }
            set
            {
                SchemaBase schema = GetSchema(name);
                Member member = (schema == AssignedMemberSchema && value is string) ? ParentProject.Members.TryGetByName((string)value) : null;
                if (member != null)
                {
                    AssignedMember = member;
                }
                else
                {
                    SetDataWithUndoAction(schema, value);
                }
            }
        }

        public override string Name
        {
            get { return DataObject.GetData(NameSchema, string.Empty); }
            set { SetDataWithUndoAction(NameSchema, value); }
        }

        public string Description
        {
            get { return DataObject.GetData(DescriptionSchema, string.Empty); }
            set { SetDataWithUndoAction(DescriptionSchema, value); }
        }

        public double? Ranking
        {
            get { return DataObject.GetData(RankingSchema, data => (double?)(double)data); }
            set { SetDataWithUndoAction(RankingSchema, value); }
        }

        /// <summary>
        /// The member of the project the item is assigned to; null where it is assigned to nobody.
        /// </summary>
        public Member AssignedMember
        {
            get
            {
                ValueChain<string> memberChain = DataObject.GetData<ValueChain<string>>(AssignedMemberSchema);
                return (ValueChain<string>.IsNullOrEmpty(memberChain)) ? null : ParentProject.Members.TryGetById(memberChain.Top);
            }
            set { SetDataWithUndoAction(AssignedMemberSchema, (value == null) ? null : value.IdChain); }
        }

        public DomainCollection<Attachment> Attachments
        {
            get
            {
                if (_attachments == null)
                {
                    _attachments = new DomainCollection<Attachment>(false, Context, this, ContextInternal.Data.Storage[Schema.AttachmentSchema]);
                }
                return _attachments;
            }
        }

        /// <summary>
        /// The state of the item; a new state must be one the workflow of its type allows.
        /// </summary>
        public ScrumState State
        {
            get
            {
                string state = DataObject.GetData(StateSchema, string.Empty);
                return ItemType.StateMappings.ContainsName(state) ? ItemType.StateMappings[state] : null;
            }
            set
            {
                ItemType.ValidateStateChange(State, value);
                SetDataWithUndoAction(StateSchema, value.Name);
            }
        }

        /// <summary>
        /// Tells whether the item is in a state of its type's workflow.
        /// </summary>
        public bool StateIsReady
        {
            get { return State != null; }
        }

        public abstract ScrumItemType ItemType { get; }

        internal override ICollection ChildCollections
        {
            get { return new IDomainCollection[] { Attachments }; }
        }

        protected abstract SchemaBase NameSchema { get; }

        protected abstract SchemaBase DescriptionSchema { get; }

        protected abstract SchemaBase AssignedMemberSchema { get; }

        protected abstract SchemaBase RankingSchema { get; }

        protected abstract SchemaBase StateSchema { get; }

        public virtual bool CanChangeState(ScrumState newState)
        {
            return newState != null && StateIsReady;
        }

        protected override void ResetChildCollections()
        {
            _attachments = null;
        }

        protected override void InitializeMappings()
        {
            base.InitializeMappings();
            PropertySchemaMappings.Add(NameSchema, "Name", true);
            PropertySchemaMappings.Add(DescriptionSchema, "Description", true);
            PropertySchemaMappings.Add(RankingSchema, "Ranking", true);
            PropertySchemaMappings.Add(AssignedMemberSchema, "AssignedMember", true);
            PropertySchemaMappings.Add(StateSchema, "State", true);
        }

        private SchemaBase GetSchema(string name)
        {
            if (!DomainSchema.ContainsSchema(name))
            {
                throw new ArgumentException(string.Format(Resources.ExcScrItmBaseInvalidSchema, name), "name");
            }
            return DomainSchema[name];
        }
    }
}
