/*
 * A set of driver configuration sources, with a selected source, a default and a way to create new
 * ones.
 */
using System.Collections.Generic;

namespace ScrumTable.DL.Data.Common.Config.Driver
{
	public interface IDriverConfigSelector : IEnumerable<IDriverConfigSource>
	{
		#region Properties

		IDriverConfigSource Selected { get; set; }

		IDriverConfigSource Default { get; }

		#endregion

		#region API

		IDriverConfigSource Create();

		#endregion
	}
}
