using ScrumTable.Common;
using ScrumTable.DL.Data.Schema;
using ScrumTable.DL.Data.Schema.ScrumTableV1;

namespace ScrumTable.BL.DM.DataManagement
{
  /// <summary>
  /// Class containing information about the driver version opened.
  /// </summary>
  public class DomainDriverInformation
  {
    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>The name.</value>
    public string Name { get; private set; }

    /// <summary>
    /// Gets the version. 
    /// </summary>
    /// <value>The version.</value>
    public string Version { get; private set; }

    /// <summary>
    /// Gets the driver.
    /// </summary>
    /// <value>The driver.</value>
    public string Driver { get; private set; }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="DomainDriverInformation"/> class.
    /// </summary>
    /// <param name="schemata">The schemata.</param>
    internal DomainDriverInformation(ScrumTableV1Schema schemata)
    {
      // The schema must not be null; its three values are copied once here and never change
      // afterwards.
      PreCondition.AssertNotNull(schemata, "schemata");

      // Name, Version and Driver have private setters, so these fields are set only in this
      // constructor.
      this.Name = schemata.Name;
      this.Version = schemata.Version;
      this.Driver = schemata.Driver;
    }
  }
}
