using ScrumTable.DL.Data.Schema;

namespace ScrumTable.BL.DM.DataManagement
{
  /// <summary>
  /// Represents a bug in a <see cref="Project"/>
  /// </summary>
  public class Bug : ScrumItemBase
  {
    /// <summary>
    /// Gets or sets the severity of the bug.
    /// </summary>
    /// <value>The severity.</value>
    public string Severity
    {
      get{ return base.DataObject.GetData(Schema.BugSchema.Severity, string.Empty); }
      // Goes through the undo path so a severity change can be undone like other field edits.
      set { SetDataWithUndoAction(Schema.BugSchema.Severity, value); }
    }

    /// <summary>
    /// Gets the type of the item.
    /// </summary>
    public override ScrumItemType ItemType
    {
      // The item type comes from the parent project, so ParentProject must be set before this is
      // read.
      get { return this.ParentProject.Types.BugType; }
    }

    /// <summary>
    /// Gets the parent collection.
    /// </summary>
    internal override IDomainCollection ParentCollection
    {
      get { return Parent.SearchCollection<Bug>(); }
    }

    protected override SchemaBase DomainSchema
    {
      get { return Schema.BugSchema; }
    }

    protected override SchemaBase NameSchema
    {
      get { return Schema.BugSchema.Name; }
    }
    
    protected override SchemaBase DescriptionSchema
    {
      get { return Schema.BugSchema.Description; }
    }
    
    protected override SchemaBase AssignedMemberSchema
    {
      get { return Schema.BugSchema.MemberId; }
    }
    
    protected override SchemaBase RankingSchema
    {
      get { return Schema.BugSchema.Ranking; }
    }
    
    protected override SchemaBase StateSchema
    {
      get { return Schema.BugSchema.State; }
    }

    public override bool CanChangeState(ScrumState newState)
    {
      // Both the base rules and the project's bug type must allow the move from the current State
      // to newState.
      return base.CanChangeState(newState) && ParentProject.Types.BugType.CanChangeState(State, newState);
    }

    protected override void InitializeMappings()
    {
      base.InitializeMappings();

      // Registers Severity after the base mappings so the shared fields are mapped first.
      this.PropertySchemaMappings.Add(Schema.BugSchema.Severity, "Severity", true);
    }
  }
}
