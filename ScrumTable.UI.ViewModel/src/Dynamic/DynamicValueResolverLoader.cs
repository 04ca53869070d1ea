/*
 * Picks the dynamic value resolver once, when the type is initialised, from a
 * DynamicValueResolverAttribute on the entry assembly. If that attribute is absent, Resolver stays
 * null and every caller gets null.
 */
using System.Reflection;

namespace ScrumTable.UI.ViewModel.Dynamic {
    public static class DynamicValueResolverLoader {
        private static readonly IDynamicValueResolver Resolver;

        static DynamicValueResolverLoader() {
            var customAttributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(DynamicValueResolverAttribute), false);
            if (customAttributes.Length <= 0) return;

            // Only the first matching attribute is used, even if the assembly declares more than
            // one.
            var dynamicAttribut = (DynamicValueResolverAttribute)customAttributes[0];
            // Whatever TryCreateContext returns, including null, is stored and returned for the
            // lifetime of the process.
            Resolver = dynamicAttribut.TryCreateContext();
        }

        public static IDynamicValueResolver TryGetDynamicValueResolver() {
            return Resolver;
        }
    }
}
