/*
 * Declares the data layer's shared contracts and event types. Driver metadata comes through
 * IDataAssemblyInfo and IDataContextInfo. Schema-driven data objects are read and written by field
 * name. Data access objects store those objects grouped by parent id chain. A data context brings
 * together the connection, storage, configuration and update events.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Monitoring;
using ScrumTable.Common.Security;
using ScrumTable.Common.Threading;

using ScrumTable.DL.Data.Schema;
using ScrumTable.DL.Data.Schema.ScrumTableV1;
using ScrumTable.DL.Data.Schema.Serialization;
using ScrumTable.DL.Data.Common.Config.Driver;
using ScrumTable.DL.Data.Common.Config.Schema;

namespace ScrumTable.DL.Data.Common
{
	/// <summary>
	/// The kinds of change reported through DataAccessObjectChanged.
	/// </summary>
	public enum DataAccessObjectChangedAction { Add, Remove };

	public delegate void DataAccessObjectChangedEventHandler(object sender, DataAccessObjectChangedEventArgs e);

	public delegate void UpdateBeginEventHandler(object sender, EventArgs args);

	public delegate void UpdateEndEventHandler(object sender, UpdateEndEventArgs args);

	/// <summary>
	/// Why a field failed to synchronize; reported in IDataSyncErrorInfo.FieldErrorReason.
	/// </summary>
	public enum DataSyncErrorReason { Unknown, Empty, NotEmpty, TooLong }

	public enum DataSourceLinkFormat { None, Url, FilePath }

	/// <summary>
	/// A flags enum, so states can be combined. Because Disconnected is zero, HasFlag(Disconnected)
	/// is always true, so compare the value to zero instead.
	/// </summary>
	[Flags]
	public enum ConnectionState { Disconnected = 0, Connected = 1, LinkBroken = 2 }

    /// <summary>
    /// A data result that can also be waited on through IAsyncResult and stopped with Cancel.
    /// </summary>
    public interface ICancellableDataResult : IDataResult, IAsyncResult
    {
        bool DataAccepted { get; }

        void Cancel();
    }

    /// <summary>
    /// Describes a driver assembly: its requirements, its schema and config selectors, and how file
    /// names map to its data and config folders.
    /// </summary>
    public interface IDataAssemblyInfo
	{
		#region Properties

		string Description { get; }

		bool AssemblyRequiresStrongAuthentication { get; }

		DataSourceLinkFormat AssemblyRequiredLinkFormat { get; }

		IDataSchemaSelector DataSchemaSelector { get; }

		IDriverConfigSelector DriverConfigSelector { get; }

		string ConfigFolderPath { get; }

		string DataFolderPath { get; }

        #endregion

        #region API

        /// <summary>
        /// Get the filepath for a data-file.
        /// </summary>
        /// <param name="fileToMap">The name of the file.</param>
        /// <returns>The filepath.</returns>
        string MapDataFilePath(string fileToMap);

        /// <summary>
        /// Get the folderpath for a backend where we can store data.
        /// </summary>
        /// <param name="folderToMap">The name of the folder.</param>
        /// <returns>The folderpath.</returns>
        string MapDataFolderPath(string folderToMap);

        /// <summary>
        /// These mirror the data path mappings above, but for the config folder.
        /// </summary>
        string MapConfigFilePath(string fileToMap);

        string MapConfigFolderPath(string folderToMap);

		#endregion
	}

	/// <summary>
	/// Adds the schema and driver config sources chosen for one context.
	/// </summary>
	public interface IDataContextInfo : IDataAssemblyInfo
	{
		#region Properties

		IDataSchemaSource ConfiguredSchemaSource { get; }

		IDriverConfigSource ConfiguredDriverConfigSource { get; }

		#endregion
	}

	/// <summary>
	/// A DataSyncError. The ids describe the object id in the source and the backend.
	/// </summary>
	public interface IDataSyncError
	{
		#region Properties

		/// <summary>
		/// Identifies the object that failed to sync. ErrorInfo holds the details for each field.
		/// </summary>
		ValueChain<string> IdChain { get; }

		IList<IDataSyncErrorInfo> ErrorInfo { get; }

		#endregion
	}

	/// <summary>
	/// A DataSyncError. The ids describe the object id in the source and the backend.
	/// </summary>
	public interface IDataSyncErrorInfo
	{
		#region Properties

		string FieldMappedName { get; }

		string FieldDisplayName { get; }

		DataSyncErrorReason FieldErrorReason { get; }

		object OriginalValue { get; }

		object Value { get; }

		Exception Error { get; }

		#endregion
	}

	/// <summary>
	/// A snapshot of a data object's id, order index and named values. ExportState produces it and
	/// ImportState consumes it.
	/// </summary>
	public interface IDataObjectState
	{
    	#region Properties

		string Id { get; }
		double OrderIndex { get; }

		IDictionary<string, object> State { get; }

		SchemaBase Schema { get; }
		
		#endregion
	}

	/// <summary>
	/// A data object described by its Schema. Fields are read and written by name through the
	/// indexer or through GetData and SetData, and it raises change notifications.
	/// </summary>
	public interface IDataObject : IDisposableObject, INotifyPropertyChanged, INotifyPropertyChanging
	{
		#region Properties

		string Id { get; }

		/// <summary>
		/// A stored id, just to remember it if we crash or something else goes wrong (i.e. resolve timeout).
		/// </summary>
		string BackEndId { get; }

		double OrderIndex { get; }

		bool IsSynchronized { get; }

		object this[string name] { get; set; }

		SchemaBase Schema { get; }
		
		#endregion

		#region API Raw Data

		IDataObjectState ExportState();

		/// <summary>
		/// Exports only the values with the given names, not every value.
		/// </summary>
		IDataObjectState ExportState(params string[] valueNames);

		/// <summary>
		/// The callbacks receive a SchemaBase and run around each value that is set.
		/// </summary>
		void ImportState(IDataObjectState toImport,
			Action<SchemaBase> beforeValueSet, Action<SchemaBase> afterValueSet);

		void ImportState(IDataObjectState toImport);

		#endregion

		#region API Raw Data

		/// <summary>
		/// The beforeWriting and afterWriting callbacks wrap the write of a single named value.
		/// </summary>
		void SetData(string name, object newValue, Action beforeWriting, Action afterWriting);

		void SetDataNotNull(string name, object newValue, Action beforeWriting, Action afterWriting);

		T GetData<T>(string name);

		T GetData<T>(string name, T defaultValue);

		/// <summary>
		/// The GetData overloads add an optional converter for the stored object and an optional
		/// default value.
		/// </summary>
		T GetData<T>(string name, Func<object, T> converter);

		T GetData<T>(string name, Func<object, T> converter, T defaultValue);

		#endregion
	}

	/// <summary>
	/// Stores data objects grouped by parent id chain. Each read has a synchronous form and a
	/// callback form, and additions and removals are reported through DataAccessObjectChanged.
	/// </summary>
	public interface IDataAccessObject : IDisposable
	{
		#region API

		IDataObject Insert(ValueChain<string> parentIdChain);

		/// <summary>
		/// Returns a bool so that an object that was not removed does not have to throw.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "1", Justification = "By intention, Remove might not throw an exception if the object was not removed.")]
		bool Delete(ValueChain<string> parentIdChain, IDataObject toDelete);

		void Delete(ValueChain<string> parentIdChain);

		void Clear();

		void Update(ValueChain<string> parentIdChain, IDataObject toUpdate);

		/// <summary>
		/// Moves toMove from parentIdChain to newParentIdChain.
		/// </summary>
		void Update(ValueChain<string> parentIdChain, IDataObject toMove, ValueChain<string> newParentIdChain);

		ICollection<IDataObject> GetAll(ValueChain<string> parentIdChain);

		void GetAll(ValueChain<string> parentIdChain, AsyncCallback callback);

		/// <summary>
		/// Yields each parent chain together with its child objects.
		/// </summary>
		IEnumerable<KeyValuePair<ValueChain<string>, ICollection<IDataObject>>> GetAll();

		IDataObject GetById(ValueChain<string> parentIdChain, string id);

		void GetById(ValueChain<string> parentIdChain, string id, AsyncCallback callback);

		event DataAccessObjectChangedEventHandler DataAccessObjectChanged;

		#endregion
	}

	public interface IDataStorage : IDisposable
	{
		#region Indexer

		/// <summary>
		/// Looks up a data access object by name.
		/// </summary>
		IDataAccessObject this[string name] { get; }

		#endregion

		#region API

		void Clear();

		#endregion
	}

	public interface IDataConnection : IDisposableObject
	{
		#region Properties

		bool IsConnected { get; }

		ConnectionState ConnectionState { get; }

		ConnectionInformationManager ConnectionManager { get; }

		string ConnectionMoniker { get; }

		#endregion

		#region API Connect

		/// <summary>
		/// Connects asynchronously; completion is reported through the callback.
		/// </summary>
		void Connect(ConnectionInformationManager connectionCtx, AsyncCallback callback, string dataMoniker);

		void ChangeUser(IDataObject credentialsObject, AsyncCallback callbackEvent);

		void ChangeUser(IDataObject credentialsObject);

		void Disconnect();
		#endregion
	}

	public interface IDataContext : IDisposableObject
	{
		#region Properties

		IDataContextInfo DriverInformation { get; }

		ScrumTableV1Schema Schema { get; }

		IDataConnection Connection { get; }

		IDriverConfig Configuration { get; }

		IDataStorage Storage { get; }

		IDataSyncDispatcher DataSyncDispatcher { get; set; }
		
		bool PropagateEvents { get; set; }

		#endregion

		#region API

		/// <summary>
		/// Imports the data under idChain and reports progress to importMonitor.
		/// </summary>
		void ImportData(ValueChain<string> idChain, IDataImportMonitor importMonitor);

		void ExportData(AsyncCallback callbackEvent);

        #endregion

        #region Events

        /// <summary>
        /// Raised around update batches; EndUpdate passes UpdateEndEventArgs.
        /// </summary>
        event UpdateBeginEventHandler BeginUpdate;

		event UpdateEndEventHandler EndUpdate;

        #endregion
    }

	public interface IDataUpdateHandler
	{
		#region API

		void BeginUpdate();
		
		void EndUpdate();
		#endregion
	}
}
