using System;
using ScrumTable.DL.Data.Common;

namespace ScrumTable.BL.DM.DataManagement
{
	/// <summary>Describes a field that could not be synchronized in the domain context</summary>
	public class DomainSyncErrorInfo
	{
		#region Properties

		/// <summary>The element (i.e. field) that caused the validation issue</summary>
		public DomainMeta Field { get; internal set; }
		/// <summary>
		/// Name under which the field is mapped in the schema, next to the name shown to users.
		/// </summary>
		public string FieldMappedName { get; internal set; }
		public string FieldDisplayName { get; internal set; }
		public DomainSyncErrorReason FieldErrorReason { get; internal set; }
		/// <summary>
		/// Value before the failed synchronization; Value holds the one that was being written.
		/// </summary>
		public object OriginalValue { get; internal set; }
		public object Value { get; internal set; }
		/// <summary>
		/// The exception raised while synchronizing, if there was one.
		/// </summary>
		public Exception Error { get; internal set; }
		#endregion

		#region Constructor

		/// <summary>
		/// Instances are filled through the internal setters within this assembly.
		/// </summary>
		internal DomainSyncErrorInfo()
		{ }
		#endregion
	}

	/// <summary>
	/// Lets callers outside the assembly get an IDomainContext without seeing the DomainContext
	/// type.
	/// </summary>
	public static class DomainContextFactory
	{
		/// <summary>Creates a new DomainContext that encapsulates the given IDataContext.<br/>
		/// Each IDomainObject created from this context will be backed by this IDataContext.</summary>
		/// <param name="connection">a IDataContext instance</param>
		/// <returns>an instance of IDomainContext that encapsulates the given IDataContext</returns>
		public static IDomainContext Create(IDataContext connection)
		{
			return new DomainContext(connection);
		}
	}
}
