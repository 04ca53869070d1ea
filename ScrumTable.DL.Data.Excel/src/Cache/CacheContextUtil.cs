using System.Collections.Generic;
using ScrumTable.Common;
using ScrumTable.DL.Data.Excel.Services.Excel;
using ScrumTable.DL.Data.Generic.Cache;

namespace ScrumTable.DL.Data.Excel.Cache
{
    /// <summary>
    /// Extension methods uses on the excel cache context
    /// </summary>
    internal static class CacheContextUtil
    {
        /// <summary>
        /// Key for the data provider stored in the cache attributes
        /// </summary>
        private const string DataProviderCacheAttribute = "DataProvider";

        /// <summary>
        /// Retrieves the data provider from Cache
        /// </summary>
        /// <param name="context">The cache data context itself</param>
        /// <returns>Returns a valid data provider if context attribute was set else NULL</returns>
        internal static DataProvider GetDataProvider(this CacheContext context)
        {
            PreCondition.AssertNotNull(context, "context");

            // Returns null when the attribute holds something other than a DataProvider.
            return context.Attributes[DataProviderCacheAttribute] as DataProvider;
        }

        /// <summary>
        /// Sets the data provider in the cache attributes
        /// </summary>
        /// <param name="context">The cache data context itself</param>
        /// <param name="provider">The data provider to store</param>
        internal static void SetDataProvider(this CacheContext context, DataProvider provider)
        {
            PreCondition.AssertNotNull(context, "context");
            // Null is accepted and stored as the attribute value.
            context.Attributes[DataProviderCacheAttribute] = provider;
        }

        /// <summary>
        /// Removes the data provider from the cache attributes
        /// </summary>
        /// <param name="context">The cache data context itself</param>
        internal static void RemoveDataProvider(this CacheContext context)
        {
            // Removes only the attribute entry. The provider object itself is left untouched.
            context.Attributes.Remove(DataProviderCacheAttribute);
        }
    }
}
