/*
 * A named driver configuration that holds its data and can save it when CanSave is true.
 */
namespace ScrumTable.DL.Data.Common.Config.Driver
{
	public interface IDriverConfigSource
	{
		#region Properties

		string Name { get; }

		IDriverConfig SourceData { get; }

		bool CanSave { get; }
		
		#endregion

		#region API

		void Save();

		#endregion
	}
}
