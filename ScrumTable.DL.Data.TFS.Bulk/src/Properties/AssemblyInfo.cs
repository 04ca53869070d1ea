using System.Reflection;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.TFS.Bulk;

[assembly: AssemblyDescription("Team Foundation Server")]
[assembly: DataAssembly(typeof(DataAssemblyDriverActivator))]
