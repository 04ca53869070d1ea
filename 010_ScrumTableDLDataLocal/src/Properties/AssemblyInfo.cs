using System.Reflection;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Local;

[assembly: AssemblyDescription("Local XML file")]
[assembly: DataAssembly(typeof(DataAssemblyDriverActivator))]
