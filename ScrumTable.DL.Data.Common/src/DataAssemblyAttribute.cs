/*
 * An assembly-level attribute that names a driver's activator type. It creates that activator on
 * demand through Activator.CreateInstance, so the type needs a public parameterless constructor.
 */
using System;

using ScrumTable.Common;
using ScrumTable.DL.Data.Common.Properties;

namespace ScrumTable.DL.Data.Common
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
	public class DataAssemblyAttribute : Attribute
	{
		#region Private Fields

		private readonly Type _dataAssemblyDriverActivatorType;
		
		#endregion

		#region Properties

		public Type DataAssemblyDriverActivatorType { get { return _dataAssemblyDriverActivatorType; } }

		#endregion

		#region Constructor

		public DataAssemblyAttribute(Type dataAssemblyDriverActivatorType)
		{
			PreCondition.AssertNotNull(dataAssemblyDriverActivatorType, "dataAssemblyDriverActivatorType");

			_dataAssemblyDriverActivatorType = dataAssemblyDriverActivatorType;
		}
		
		#endregion

		#region API

		/// <summary>
		/// Throws InvalidOperationException if the stored type is null or does not implement
		/// IDataAssemblyDriverActivator. Every call returns a new instance.
		/// </summary>
		public IDataAssemblyDriverActivator CreateDataAssemblyDriverActivator()
		{
			if (_dataAssemblyDriverActivatorType == null)
				throw new InvalidOperationException(Resources.ExcDataDriverDataTypeNull);

			if (!typeof(IDataAssemblyDriverActivator).IsAssignableFrom(_dataAssemblyDriverActivatorType))
				throw new InvalidOperationException(Resources.ExcDataDriverInvalidClass);

			return (IDataAssemblyDriverActivator)Activator.CreateInstance(_dataAssemblyDriverActivatorType);
		}

		#endregion
	}
}
