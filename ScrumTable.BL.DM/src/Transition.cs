/*
 * Read-only domain item for a state transition, taking its name and its from and to state
 * identifiers from its data object, with an empty string as the default for each. It owns no child
 * collections.
 */
using System.Collections;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.BL.DM.DataManagement
{
  public class Transition : DomainBase
  {
    public override string Name
    {
      get
      {
        return DataObject.GetData(Schema.TransitionSchema.Name, string.Empty);
      }
      // Assigned values are discarded, so Name always reflects the data object.
      set
      {
      }
    }
    
    /// <summary>
    /// Gets the from state identifier.
    /// </summary>
    /// <value>The from state identifier.</value>
    public string FromState
    {
      get
      {
        return DataObject.GetData(
          Schema.TransitionSchema.From, string.Empty);
      }
    }

    /// <summary>
    /// Gets the to state identifier.
    /// </summary>
    /// <value>The state identifier.</value>
    public string ToState
    {
      get
      {
        return DataObject.GetData(
          Schema.TransitionSchema.To, string.Empty);
      }
    }

    internal override IDomainCollection ParentCollection
    {
      get { return Parent.SearchCollection<Transition>(); }
    }

    internal override ICollection ChildCollections
    {
      // Returns a new empty array on each call, since a transition has no children to enumerate.
      get { return new IDomainCollection[0]; }
    }

    protected override SchemaBase DomainSchema
    {
      get { return Schema.TransitionSchema; }
    }

    protected override void ResetChildCollections()
    {
    }

    protected override void InitializeMappings()
    {
      base.InitializeMappings();

      // Maps the schema's name field to Name, with null as the third argument, whereas Bug passes
      // true for its own mapping.
      this.PropertySchemaMappings.Add(Schema.TransitionSchema.Name, "Name", null);
    }
  }
}
