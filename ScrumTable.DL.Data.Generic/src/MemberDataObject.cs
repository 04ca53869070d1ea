/*
 * Wraps one CacheMember as a data object whose properties are read through schema keys. The
 * constructor subscribes to the member's PropertyChanged and PropertyChanging events and registers
 * a getter for each of five MemberSchema fields in NameSchemaMappings. ReleaseManagedResources
 * detaches both handlers again. Each getter ignores its schema argument and returns one value from
 * the wrapped member.
 */
namespace ScrumTable.DL.Data.Generic
{
    using System.ComponentModel;
    using ScrumTable.Common;
    using ScrumTable.DL.Data.Generic.Cache;
    using ScrumTable.DL.Data.Schema;
    using ScrumTable.DL.Data.Schema.ScrumTableV1;

    /// <summary>
    /// The data access object for a member.
    /// </summary>
    internal class MemberDataObject : DataObjectBase<MemberSchema, CacheMember>
    {
        /// <summary>
        /// The wrapped member, fixed at construction; Element returns it.
        /// </summary>
        private readonly CacheMember _data;

        /// <summary>
        /// Gets the typed schema.
        /// </summary>
        protected sealed override MemberSchema TypedSchema
        {
            get
            {
                // The constructor takes its mapping keys from this schema.
                return this.ScrumTableSchema.MemberSchema;
            }
        }

        /// <summary>
        /// Gets the internal member object.
        /// </summary>
        protected override CacheMember Element
        {
            get
            {
                return _data;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MemberDataObject"/> class.
        /// </summary>
        /// <param name="parent">The parent object.</param>
        /// <param name="member">The member element.</param>
        internal MemberDataObject(DataAccessObjectBase parent, CacheMember member)
            : base(parent)
        {
            PreCondition.AssertNotNull(member, "member");

            _data = member;
            // The handlers stay attached until ReleaseManagedResources removes them.
            _data.PropertyChanged += OnDataPropertyChanged;
            _data.PropertyChanging += OnDataPropertyChanging;

            // Several keys read members with other names: Name gives DisplayName, EMail gives
            // MailAddress, PictureUri gives PictureUrl and TeamIds gives AssignedToTeamChains.
            this.NameSchemaMappings.Add(this.TypedSchema.Name, this.GetName);
            this.NameSchemaMappings.Add(this.TypedSchema.EMail, this.GetEMail);
            this.NameSchemaMappings.Add(this.TypedSchema.PictureUri, this.GetPictureUri);
            this.NameSchemaMappings.Add(this.TypedSchema.HasLoginData, this.GetHasLogInData);
            this.NameSchemaMappings.Add(this.TypedSchema.TeamIds, this.GetAssignedTeams);
        }

        /// <summary>
        /// Releases managed resources.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();
            // Removing both handlers means later changes to the cached member no longer call into
            // this released object.
            _data.PropertyChanging -= OnDataPropertyChanging;
            _data.PropertyChanged -= OnDataPropertyChanged;
        }

        // Delegate methods to get all properties
        private object GetName(SchemaBase schema)
        {
            return _data.DisplayName;
        }

        private object GetEMail(SchemaBase schema)
        {
            return _data.MailAddress;
        }

        private object GetPictureUri(SchemaBase schema)
        {
            return _data.PictureUrl;
        }

        private object GetHasLogInData(SchemaBase schema)
        {
            return _data.HasLogInData;
        }

        private object GetAssignedTeams(SchemaBase schema)
        {
            return _data.AssignedToTeamChains;
        }
    }
}
