using System.ComponentModel;

namespace ScrumTable.BL.DM.DataManagement
{
  /// <summary>
  /// Interface describing the methods implemented by a type of sprint item
  /// </summary>
  public interface IScrumItem : INotifyPropertyChanged, INotifyPropertyChanging
  {
    /// <summary>
    /// Gets or sets the value of a certain child-property by name.
    /// </summary>
    object this[string name] { get; set; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    string Name { get; set; }

    /// <summary>
    /// Gets or sets the ranking.
    /// </summary>
    /// <value>The ranking.</value>
    double? Ranking { get; set; }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>The description.</value>
    string Description { get; set; }

    /// <summary>
    /// Gets or sets the assigned member.
    /// </summary>
    /// <value>The assigned member.</value>
    Member AssignedMember { get; set; }

    /// <summary>
    /// Gets the sprint items attachments.
    /// </summary>
    /// <value>The sprint items attachments.</value>
    DomainCollection<Attachment> Attachments { get; }

    /// <summary>
    /// Gets the parent.
    /// </summary>
    /// <value>The parent.</value>
    DomainBase Parent { get; }

    /// <summary>
    /// Gets the backend ID.
    /// </summary>
    string BackEndId { get; }

    /// <summary>
    /// Gets or sets the state.
    /// </summary>
    /// <value>The state.</value>
    ScrumState State { get; set; }

    /// <summary>
    /// Gets a value indicating whether the member state is ready.
    /// </summary>
    bool StateIsReady { get; }

    /// <summary>
    /// Gets the Id.
    /// </summary>
    string Id { get; }
  }
}
