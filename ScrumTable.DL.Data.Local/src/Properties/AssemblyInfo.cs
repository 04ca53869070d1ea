using System.Reflection;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Local;

[assembly: AssemblyDescription("ScrumTable - Local XML data storage assembly.")]
[assembly: DataAssembly(typeof(DataAssemblyDriverActivator))]
