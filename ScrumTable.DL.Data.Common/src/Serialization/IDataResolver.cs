/*
 * Maps a URI to a stored copy based on a recommended path.
 */
using System;

namespace ScrumTable.DL.Data.Common.Serialization
{
	public interface IDataResolver
	{
		#region API

		Uri ResolveTo(string recommendedPath, Uri toDownload);

		#endregion
	}
}
