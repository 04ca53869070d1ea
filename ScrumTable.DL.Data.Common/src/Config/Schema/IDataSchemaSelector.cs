/*
 * A set of schema sources, with a selection that can be changed, a default, and a way to create
 * new sources.
 */
using System.Collections.Generic;

namespace ScrumTable.DL.Data.Common.Config.Schema
{
	public interface IDataSchemaSelector : IEnumerable<IDataSchemaSource>
	{
		#region Properties

		IDataSchemaSource Selected { get; set; }

		IDataSchemaSource Default { get; }

		#endregion

		#region API

		IDataSchemaSource Create();

		#endregion
	}
}
