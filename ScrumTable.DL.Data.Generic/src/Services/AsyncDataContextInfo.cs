namespace ScrumTable.DL.Data.Generic.Services
{
    using ScrumTable.Common.Security;
    using Schema.ScrumTableV1;

    /// <summary>
    /// Implements an asynchronous execution context for running various data I/O.
    /// </summary>
    public class AsyncDataContextInfo
    {
        /// <summary>
        /// Gets or sets the manager for managing all available connections.
        /// </summary>
        /// <value>
        /// An instance of <see cref="ConnectionInformationManager"/> that allows establishing
        /// network connections to data sources.
        /// </value>
        public ConnectionInformationManager ConnectionManager { get; internal set; }

        /// <summary>
        /// Gets or sets the string that specifies the data source to establish a connection to.
        /// </summary>
        /// <value>A string that references the unique identifier of the data source.</value>
        public string ConnectionMoniker { get; internal set; }

        /// <summary>
        /// Gets or sets an instance of the data schema.
        /// </summary>
        /// <value>
        /// An instance of <see cref="ScrumTableV1Schema"/>.
        /// </value>
        /// <seealso cref="ScrumTableV1Schema"/>
        public ScrumTableV1Schema Schema { get; internal set; }
    }
}
