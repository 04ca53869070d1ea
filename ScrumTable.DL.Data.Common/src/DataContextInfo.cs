/*
 * Wraps an IDataAssemblyInfo for one data context and fixes which schema source and driver config
 * source were selected when the context was built. Every other member forwards directly to the
 * wrapped assembly info.
 */
using ScrumTable.Common;
using ScrumTable.DL.Data.Common.Config.Driver;
using ScrumTable.DL.Data.Common.Config.Schema;

namespace ScrumTable.DL.Data.Common
{
	public class DataContextInfo : IDataContextInfo
	{
		#region Private Fields

		private readonly IDataAssemblyInfo _assemblyInfo;

		#endregion

		#region Properties

		public IDataSchemaSource ConfiguredSchemaSource { get; private set; }

		public IDriverConfigSource ConfiguredDriverConfigSource { get; private set; }

		public string Description { get { return _assemblyInfo.Description; } }

		public string ConfigFolderPath { get { return _assemblyInfo.ConfigFolderPath; } }

		public string DataFolderPath { get { return _assemblyInfo.DataFolderPath; } }

		public bool AssemblyRequiresStrongAuthentication { get { return _assemblyInfo.AssemblyRequiresStrongAuthentication; } }

		public DataSourceLinkFormat AssemblyRequiredLinkFormat { get { return _assemblyInfo.AssemblyRequiredLinkFormat; } }

		/// <summary>
		/// These are explicit implementations, so the selectors can be reached only through an
		/// IDataAssemblyInfo reference. They forward to the live selectors, not to the snapshot.
		/// </summary>
		IDataSchemaSelector IDataAssemblyInfo.DataSchemaSelector { get { return _assemblyInfo.DataSchemaSelector; } }

		IDriverConfigSelector IDataAssemblyInfo.DriverConfigSelector { get { return _assemblyInfo.DriverConfigSelector; } }

		#endregion

		#region Constructor

		public DataContextInfo(IDataAssemblyInfo assemblyInfo)
		{
			PreCondition.AssertNotNull(assemblyInfo, "assemblyInfo");

			_assemblyInfo = assemblyInfo;

			// Reads Selected once, here. If a selector's Selected changes later,
			// ConfiguredSchemaSource and ConfiguredDriverConfigSource still hold the sources
			// chosen at construction.
			ConfiguredSchemaSource = _assemblyInfo.DataSchemaSelector.Selected;
			ConfiguredDriverConfigSource = _assemblyInfo.DriverConfigSelector.Selected;
		}

		#endregion

		#region API

		/// <summary>
		/// All path mapping is passed through unchanged to the wrapped assembly info.
		/// </summary>
		public string MapDataFilePath(string fileToMap) { return _assemblyInfo.MapDataFilePath(fileToMap); }

		public string MapDataFolderPath(string folderToMap) { return _assemblyInfo.MapDataFolderPath(folderToMap);}

		public string MapConfigFilePath(string fileToMap) { return _assemblyInfo.MapConfigFilePath(fileToMap);}

		public string MapConfigFolderPath(string folderToMap) { return _assemblyInfo.MapConfigFolderPath(folderToMap); }

		#endregion
	}
}
