using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security;
using ScrumTable.Common;
using ScrumTable.Common.Logging;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Properties;

namespace ScrumTable.DL.Data
{
    public class DataConnectionFactory
    {
        /// <summary>
        /// Filled on the first read of CachedDataAssemblies and never refreshed, so drivers added
        /// later are only seen through AvailableDataAssemblies.
        /// </summary>
        private static IList<DataAssembly> _dataAssemblies;

        /// <summary>
        /// Information about what assemblies are available to use with the data connection factory.
        /// </summary>
        /// <remarks>
        /// Any assemblies which are not marked with a DataAssembly attribute are not returned.
        /// </remarks>
        /// <value>A list where each element describes an assembly which can be utilized.</value>
        public static IList<DataAssembly> AvailableDataAssemblies
        {
            get
            {
                // Rescans and reloads every driver on each read. The scan is rooted at the
                // application's base directory, so the working directory does not affect which
                // drivers are found.
                return DataAssembly.FromDriversDirectory(
                    System.AppDomain.CurrentDomain.BaseDirectory);
            }
        }

        /// <summary>
        /// Gets the cached data assemblies.
        /// </summary>
        public static IList<DataAssembly> CachedDataAssemblies
        {
            get
            {
                // There is no locking, so two threads reading at once may each scan and overwrite
                // the field. An empty result is still non-null and stays cached.
                if (_dataAssemblies == null)
                {
                    _dataAssemblies = AvailableDataAssemblies;
                }

                return _dataAssemblies;
            }
        }

        /// <summary>
        ///  Using the specified assembly, instantiate a <see cref="IDataContext"/> instance which can be used
        /// to manage data.  Callers should call <see cref="IDataContext.Dispose"/> when completed.
        /// </summary>
        /// <remarks>
        /// Due to the use of reflection, the performance of this method is poor and often inhibited
        /// by the time it takes to create the context.  Caching data contexts created from this factory
        /// is recommended.
        /// </remarks>
        /// <param name="assembly">Information about a assembly to use to create the context from.</param>
        /// <returns>A new context isntance which caller should dispose after use.</returns>
        /// <exception cref="SecurityException">Can be raised when there are problems loading an assembly.</exception>
        /// <exception cref="FileNotFoundException">Not necessarily thrown but indicates a problem with the DataAssembly class.</exception>
        /// <exception cref="System.BadImageFormatException">Not necessarily thrown but indicates a problem with the DataAssembly class.</exception>
        /// <exception cref="IOException">Not necessarily thrown but indicates a problem with the DataAssembly class.</exception>
        /// <seealso cref="IDataContext"/>
        /// <seealso cref="DataAssembly"/>
        /// <seealso cref="DataConnectionFactory.AvailableDataAssemblies"/>
        public static IDataContext Create(DataAssembly assembly)
        {
            // Fails fast on null before logging, so the log never records a null assembly.
            PreCondition.AssertNotNull(assembly, "assembly");

            Logger<DataConnectionFactory>.InfoFormat(Resources.LogCreateDataContextAssembly, assembly);
            return assembly.InstantiateDataContext();
        }
    }
}
