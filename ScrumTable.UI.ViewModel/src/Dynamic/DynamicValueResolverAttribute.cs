using System;
using ScrumTable.Common;

namespace ScrumTable.UI.ViewModel.Dynamic
{
    /// <summary>
    /// Names, on the program's assembly, the class that gives the items values of their own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public class DynamicValueResolverAttribute : Attribute
    {
        public DynamicValueResolverAttribute(Type resolverType)
        {
            PreCondition.AssertNotNull(resolverType, "resolverType");
            ResolverType = resolverType;
        }

        public Type ResolverType { get; private set; }

        /// <summary>
        /// A resolver of the named class; null where it is no resolver.
        /// </summary>
        public IDynamicValueResolver TryCreateContext()
        {
            return typeof(IDynamicValueResolver).IsAssignableFrom(ResolverType) ? (IDynamicValueResolver)Activator.CreateInstance(ResolverType) : null;
        }
    }
}
