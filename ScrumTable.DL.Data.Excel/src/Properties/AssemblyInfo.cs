using System.Reflection;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Excel;

[assembly: AssemblyDescription("Excel workbook")]
[assembly: DataAssembly(typeof(DataAssemblyDriverActivator))]
