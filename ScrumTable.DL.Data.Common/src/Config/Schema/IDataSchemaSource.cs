/*
 * A named schema source that holds its deserialized SchemataRoot and a list of legacy names.
 */
using System.Collections;
using System.Collections.Generic;

using ScrumTable.DL.Data.Schema.Serialization;

namespace ScrumTable.DL.Data.Common.Config.Schema
{
	public interface IDataSchemaSource
	{
		#region Properties

		string Name { get; }

		IEnumerable<string> LegacyNames { get; }

		SchemataRoot SourceData { get; }
		
		#endregion
	}
}
