using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.Common;

namespace ScrumTable.DL.Data.TFS.Services.TeamFoundation
{
    /// <summary>
    /// Utility methods for the <see cref="Field"/> class.
    /// </summary>
    public static class TfsField
    {
        /// <summary>
        /// Indicates whether the <paramref name="tfsField"/> is read-only or not.
        /// </summary>
        /// <remarks>
        /// A <see cref="Field"/> that has a <see cref="Field.AllowedValues"/> property that is not null can not be set.
        /// You have to populate the <see cref="Field"/> with <see cref="Field.InvalidateProperties"/>.
        /// </remarks>
        /// <param name="tfsField">The TFS field.</param>
        /// <returns>true, if the field is read-only, false otherwise.</returns>
        public static bool IsReadOnly(this Field tfsField)
        {
            PreCondition.AssertNotNull(tfsField, "tfsField");

            // Reports read-only only when AllowedValues is non-null and the field is not editable.
            // A field with null AllowedValues always counts as writable, whatever IsEditable says.
            return tfsField.InvalidateProperties() && !tfsField.IsEditable;
        }

        /// <summary>
        /// Indicates whether the <paramref name="tfsField"/> has invalid properties.
        /// </summary>
        /// <param name="tfsField">The TFS field.</param>
        /// <returns>true, if the underlying fields properties collection has invalid entries, false otherwise.</returns>
        public static bool InvalidateProperties(this Field tfsField)
        {
            PreCondition.AssertNotNull(tfsField, "tfsField");

            // True exactly when AllowedValues is non-null; IsReadOnly depends on this test.
            return tfsField.AllowedValues != null;
        }
    }
}
