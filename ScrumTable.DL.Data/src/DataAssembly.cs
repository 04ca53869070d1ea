using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Security;
using ScrumTable.Common;
using ScrumTable.Common.FileSystem;
using ScrumTable.Common.Logging;
using ScrumTable.Common.Reflection;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Common.Config.Driver;
using ScrumTable.DL.Data.Common.Config.Schema;
using ScrumTable.DL.Data.Properties;

namespace ScrumTable.DL.Data
{
    /// <summary>
    /// Wraps one loaded driver assembly. It is only built through FromAssembly, which requires a
    /// DataAssemblyAttribute, so DataAssemblyInfo is never null after construction.
    /// </summary>
    public class DataAssembly : IDataAssemblyInfo
    {
        private const string DllFilter = "*.dll";
        private const string DriverFolder = "Drivers";

        /// <summary>
        /// Gets the assembly description if specified otherwise returns the CompanyName
        /// as found in the .dll assemblyInfo.cs file manually or through the project properties.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Gets a value indicating whether assembly requires strong authentication.
        /// </summary>
        public bool AssemblyRequiresStrongAuthentication { get; private set; }

        /// <summary>
        /// Gets the assembly required link format.
        /// </summary>
        public DataSourceLinkFormat AssemblyRequiredLinkFormat { get; private set; }

        /// <summary>
        /// Gets the assembly required data file extension.  Not specified if the format is not <see cref="DataSourceLinkFormat.File"/>.
        /// </summary>
        public string AssemblyRequiredDataExtension { get; private set; }

        /// <summary>
        /// Gets the assembly image, a 16x16 bitmap retrieved from the assemblies resources.
        /// </summary>
        public Bitmap AssemblyBitmap { get; private set; }

        /// <summary>
        /// Gets the selector used to dynamically select schemas the plugin supports.
        /// </summary>
        public IDataSchemaSelector DataSchemaSelector { get; private set; }

        /// <summary>
        /// Gets the selector used to dynamically select up a driver configuration.
        /// </summary>
        public IDriverConfigSelector DriverConfigSelector { get; private set; }

        /// <summary>
        /// Gets the config folder path where resources for configuring a context should be placed.
        /// </summary>
        public string ConfigFolderPath
        {
            get
            {
                return GetPlugInConfigFolder().FullName;
            }
        }

        /// <summary>
        /// Gets the data folder path where resources for datacontexts of a given assembly
        /// should exist.
        /// </summary>
        public string DataFolderPath
        {
            get
            {
                return GetPlugInDataFolder().FullName;
            }
        }

        /// <summary>
        /// Gets or sets the data assembly information.
        /// </summary>
        private DataAssemblyAttribute DataAssemblyInfo { get; set; }

        /// <summary>
        /// Gets or sets the data assembly driver activator instantiated from the reflected assembly.
        /// </summary>
        private IDataAssemblyDriverActivator DataAssemblyDriverActivator { get; set; }

        /// <summary>
        /// The driver assembly is taken as the one that declares the activator type, not whichever
        /// file was loaded. Names, locations and embedded resources all come from this assembly.
        /// </summary>
        private Assembly DataAssemblyDefinition
        {
            get
            {
                return DataAssemblyInfo.DataAssemblyDriverActivatorType.Assembly;
            }          
        }

        private DataAssembly(DataAssemblyAttribute attribute, Bitmap bitmap)
        {
            PreCondition.AssertNotNull(attribute, "attribute");

            DataAssemblyInfo = attribute;
            // The activator must exist before the properties below, because each of them reads
            // from it.
            DataAssemblyDriverActivator = attribute.CreateDataAssemblyDriverActivator();
            AssemblyBitmap = bitmap;

            // Load information from the driver activator.
            AssemblyRequiredLinkFormat = DataAssemblyDriverActivator.RequiredLinkFormat;
            AssemblyRequiresStrongAuthentication = DataAssemblyDriverActivator.RequiresStrongAuthentication;
            AssemblyRequiredDataExtension = DataAssemblyDriverActivator.RequiredDataExtension;

            // Load information from the driver assembly.
            Description = AssemblyUtil.GetAssemblyDescription(DataAssemblyDefinition);

            // Load plugin selectors based on loaded assembly.
            DataSchemaSelector = DataAssemblyDriverActivator.CreateSchemaSelector(this);
            // The selectors receive this instance while the constructor is still running.
            // Description and the link properties are already set at this point, but later steps
            // are not.
            DriverConfigSelector = DataAssemblyDriverActivator.CreateDriverConfigSelector(this);
         }

        public override string ToString()
        {
            return String.Format("{0} [{1}]", base.ToString(), DataAssemblyDefinition.FullName);
        }

        /// <summary>
        /// Construct an fully-qualified path required to load or access a file from
        /// the data folder of this assembly.
        /// </summary>
        /// <param name="fileToMap">File to construct a path for.</param>
        /// <returns>Path to data file as specified or mapped.</returns>
        public string MapDataFilePath(string fileToMap)
        {
            PreCondition.AssertNotNullOrEmpty(fileToMap, "fileToMap");

            return MapFilePath(fileToMap, GetPlugInDataFolder);
        }

        /// <summary>
        /// Construct an fully-qualified path required to load or access a folder from
        /// the data folder of this assembly.
        /// </summary>
        /// <param name="folderToMap">Folder to construct a path for.</param>
        /// <returns>Path to data folder as specified or mapped.</returns>
        public string MapDataFolderPath(string folderToMap)
        {
            PreCondition.AssertNotNullOrEmpty(folderToMap, "folderToMap");

            return MapFolderPath(folderToMap, GetPlugInDataFolder);
        }

        /// <summary>
        /// Construct an fully-qualified path required to load or access
        /// a file from the config folder of this assembly.
        /// </summary>
        /// <param name="fileToMap">File to construct a path for.</param>
        /// <returns>Path to config file as specified or mapped.</returns>
        public string MapConfigFilePath(string fileToMap)
        {
            PreCondition.AssertNotNullOrEmpty(fileToMap, "fileToMap");

            return MapFilePath(fileToMap, GetPlugInConfigFolder);
        }

        /// <summary>
        /// Construct an fully-qualified path required to load or access
        /// a config folder from the config folder of this assembly.
        /// </summary>
        /// <param name="folderToMap">Folder to construct a path for.</param>
        /// <returns>Path to config folder as specified or mapped.</returns>
        public string MapConfigFolderPath(string folderToMap)
        {
            PreCondition.AssertNotNullOrEmpty(folderToMap, "folderToMap");

            return MapFolderPath(folderToMap, GetPlugInConfigFolder);
        }

        /// <summary>
        /// Instantiate a <see cref="IDataContext"/> type declared via attribute within
        /// the referenced assembly and return it.
        /// </summary>
        /// <returns>An instantiated data context to use.</returns>
        internal IDataContext InstantiateDataContext()
        {
            return DataAssemblyDriverActivator
                .CreateContext(new DataContextInfo(this));
        }

        /// <summary>
        /// Lookup order is: the plug-in folder, then the driver assembly's folder, then the raw
        /// input resolved against the working directory. If none of them exists, the plug-in folder
        /// path is still returned, so callers can create a new file there. Rooted paths skip all of
        /// this.
        /// </summary>
        private string MapFilePath(string fileToMap, Func<DirectoryInfo> plugInFolderFunctor)
        {
            if (Path.IsPathRooted(fileToMap))
            {
                return fileToMap;
            }

            // First, look in the app data folder of the plugin.
            var plugInFolder = plugInFolderFunctor();

            // Example: "data.xml" with the data folder "C:\App\Data\Foo" gives
            // "C:\App\Data\Foo\data.xml".
            var mappedFile =
                Path.Combine(plugInFolder.FullName, fileToMap);

            // Then look in the assembly folder.
            var relativeMappedFile =
                Path.Combine(Path.GetDirectoryName(DataAssemblyDefinition.Location) ?? string.Empty, fileToMap);

            // Calling the functor above creates the plug-in folder, and for data also extracts
            // resources, even when the result is rooted elsewhere.
            if (File.Exists(mappedFile))
            {
                return mappedFile;
            }

            if (File.Exists(relativeMappedFile))
            {
                return relativeMappedFile;
            }

            // As a last ditch, lets try the file the way it came in or was mapped.
            if (File.Exists(fileToMap))
            {
                return fileToMap;
            }

            return mappedFile;
        }

        /// <summary>
        /// Follows the same lookup and fallback order as MapFilePath, but tests for directories
        /// instead of files.
        /// </summary>
        private string MapFolderPath(string folderToMap, Func<DirectoryInfo> plugInFolderFunctor)
        {
            if (Path.IsPathRooted(folderToMap))
            {
                return folderToMap;
            }

            // First, look in the app data folder of the plugin.
            var plugInFolder = plugInFolderFunctor();

            var mappedFolder =
                Path.Combine(plugInFolder.FullName, folderToMap);

            // Then look in the assembly folder.
            var relativeMappedFolder =
                Path.Combine(Path.GetDirectoryName(DataAssemblyDefinition.Location) ?? string.Empty, folderToMap);

            if (Directory.Exists(mappedFolder))
            {
                return mappedFolder;
            }

            if (Directory.Exists(relativeMappedFolder))
            {
                return relativeMappedFolder;
            }

            // As a last ditch, lets try the folder the way it came in or was mapped.
            if (Directory.Exists(folderToMap))
            {
                return folderToMap;
            }

            return mappedFolder;
        }

        /// <summary>
        /// The folder is named after the driver assembly, so each plug-in gets its own folder. The
        /// callback extracts ".Resources.Data" embedded resources into the folder when it is
        /// ensured.
        /// </summary>
        private DirectoryInfo GetPlugInDataFolder()
        {
            // Data folder is an added safety to ensure that all plugin dirs match the
            // name of the assembly even if it is an T4 template.
            return DirectoryUtil.EnsureExistsFrom(
                Path.Combine(
                    DataFolderUtil.GetDataPath(),
                    DataAssemblyDefinition.GetName().Name),
                toEnsureExists => AssemblyUtil.ExtractAssemblyResources(
                    DataAssemblyDefinition, ".Resources.Data", toEnsureExists.FullName));
        }

        /// <summary>
        /// Unlike the data folder, no resources are extracted here.
        /// </summary>
        private DirectoryInfo GetPlugInConfigFolder()
        {
            // Config folder is an added safety to ensure that all plugin dirs match the
            // name of the assembly even if it is an T4 template.
            return DirectoryUtil.EnsureExists(
                Path.Combine(
                    DataFolderUtil.GetConfigPath(),
                    DataAssemblyDefinition.GetName().Name));
        }

        public static DataAssembly FromAssembly(Assembly loadedAssembly)
        {
            PreCondition.AssertNotNull(loadedAssembly, "loadedAssembly");

            // This requires an exact type match, so subclasses of DataAssemblyAttribute are
            // ignored. If several attributes are present, only the first is used.
            var assemblyInfo =
                (from customAttrib in loadedAssembly.GetCustomAttributes(true)
                 where customAttrib.GetType() == typeof(DataAssemblyAttribute)
                 select customAttrib as DataAssemblyAttribute).FirstOrDefault();

            if (assemblyInfo != null)
            {
                Logger<DataAssembly>.InfoFormat(Resources.LogDataLayerObjCreated, loadedAssembly.Location);
                // Exceptions thrown by the activator or selectors during construction surface
                // here, and LoadDataAssembly catches them.
                return new DataAssembly(assemblyInfo, LoadBitmap(loadedAssembly));
            }

            // Not a compatible data assembly type.
            return null;
        }

        /// <summary>
        /// Load any assemblies in the specified directory which are marked as
        /// data assemblies.
        /// </summary>
        /// <param name="directoryPath">The path to search to load.</param>
        /// <returns>A list of loaded data assemblies.</returns>
        public static IList<DataAssembly> FromDirectory(string directoryPath)
        {
            PreCondition.AssertNotNullOrEmpty(directoryPath, "directoryPath");

            return LoadDataAssembliesFrom(new DirectoryInfo(directoryPath));
        }

        /// <summary>
        /// Only subfolders of "Drivers" are scanned, one level deep. DLLs placed directly in
        /// "Drivers" are ignored. If "Drivers" is missing, GetDirectories throws.
        /// </summary>
        internal static IList<DataAssembly> FromDriversDirectory(string directoryPath)
        {
            PreCondition.AssertNotNullOrEmpty(directoryPath, "directoryPath");

            var toReturn = new List<DataAssembly>();

            var driversDir = new DirectoryInfo(Path.Combine(directoryPath, DriverFolder));
            foreach (var loadableDir in driversDir.GetDirectories())
            {
                toReturn.AddRange(LoadDataAssembliesFrom(loadableDir));
            }

            return toReturn;
        }

        private static IList<DataAssembly> LoadDataAssembliesFrom(DirectoryInfo parentDir)
        {
            var toReturn = new List<DataAssembly>();

            // A missing directory yields an empty list instead of an exception.
            if (parentDir.Exists)
            {
                // Every DLL is loaded into the process, including helper libraries that are not
                // drivers. Loaded assemblies cannot be unloaded.
                foreach (var assembly in parentDir.GetFiles(DllFilter))
                {
                    // Try to load internal implementations packed into the driver folder.
                    var loadedAssembly = LoadDataAssembly(assembly.FullName);

                    if (loadedAssembly != null)
                    {
                        toReturn.Add(loadedAssembly);
                    }
                }
            }

            return toReturn;
        }

        [DebuggerStepThrough]
        private static DataAssembly LoadDataAssembly(string assemblyPath)
        {
            try
            {
                // Any load failure, such as a bad image, a security problem or a construction
                // error, is logged and skipped. This keeps one broken driver from stopping
                // discovery of the others.
                return FromAssembly(Assembly.LoadFrom(assemblyPath));
            }
            catch (Exception ex)
            {
                Logger<DataAssembly>.Info(Resources.LogDataAssLoadFailed, ex);
            }
            return null;
        }

        /// <summary>
        /// Load the predefined resource dll Icon from the specified assembly and return it.
        /// It is expected that all implementations of plugins will follow the naming conventions
        /// for the resource dll and name the variable "Icon".  The graphic is expected to be
        /// a 16x16 pixel image icon type (it doesn't have to be an Icon but has to be 16x16).
        /// </summary>
        /// <param name="assembly">The assembly to load the Icon from.</param>
        /// <returns>Loaded Icon resource from the specified assembly.</returns>
        private static Bitmap LoadBitmap(Assembly assembly)
        {
            try
            {
                // Uses the first manifest resource whose name contains ".Properties.Resources". If
                // no such resource exists, the bitmap is null.
                var resources =
                    from resourceName in assembly.GetManifestResourceNames()
                    where resourceName.Contains(".Properties.Resources")
                    select resourceName;

                var resourceAssemblyFullName = resources.FirstOrDefault();

                if (!String.IsNullOrEmpty(resourceAssemblyFullName))
                {
                    // Strips the trailing ".resources". For example,
                    // "Foo.Properties.Resources.resources" becomes "Foo.Properties.Resources", the
                    // base name ResourceManager expects.
                    var resourceAssemblyName = resourceAssemblyFullName.Substring(
                        0, resourceAssemblyFullName.LastIndexOf('.'));

                    var resourceSet = new ResourceManager(resourceAssemblyName, assembly);

                    // Releases the resource sets once the icon is read. Lookup uses the invariant
                    // culture, so the neutral resources are read.
                    using (new DisposeAction(resourceSet.ReleaseAllResources))
                    {
                        // A resource named "Icon" that is not a Bitmap throws here; the exception
                        // is logged and null is returned.
                        return (Bitmap)resourceSet.GetObject("Icon", CultureInfo.InvariantCulture);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger<DataAssembly>.Info(Resources.LogDataAssLoadFailed, ex);
            }
            return null;
        }
    }
}
