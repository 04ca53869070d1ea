using System;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.Common;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.DL.Data.TFS.Services.TeamFoundation
{
    /// <summary>
    /// Provides functionality to manipulate and get information on WorkItems.
    /// </summary>
    public static class TfsWorkItem
    {
        /// <summary>
        /// Describes the default work item ID for new work items.
        /// </summary>
        public const int DefaultId = 0;

        /// <summary>
        /// Tries to evaluate a field for the given item.
        /// </summary>
        /// <param name="input">
        /// From which item to get the field. 
        /// </param>
        /// <param name="toGetValue">
        /// To get the field for.
        /// </param>
        /// <returns>
        /// The field or null if not found.
        /// </returns>
        public static Field TryGetField(this WorkItem input, SchemaBase toGetValue)
        {
            // The schema's mapped name is the field reference name used on the work item.
            return TryGetField(input, toGetValue.SchemaMappedName);
        }

        /// <summary>
        /// Tries to evaluate a field for the given item.
        /// </summary>
        /// <param name="input">
        /// From which item to get the field. 
        /// </param>
        /// <param name="toGetValue">
        /// To get the field for.
        /// </param>
        /// <returns>
        /// The field or null if not found.
        /// </returns>
        public static Field TryGetField(this WorkItem input, string toGetValue)
        {
            PreCondition.AssertNotNull(input, "input");

            // A null name or a field not defined on the item's type yields null instead of an
            // exception from the field collection.
            if (toGetValue != null && input.Fields.Contains(toGetValue))
            {
                return input.Fields[toGetValue];
            }

            return null;
        }

        /// <summary>
        /// Tries to evaluate a value for the given work item.
        /// If the item-field is not found or the value is not convertable
        /// the given default value is returned.
        /// </summary>
        /// <typeparam name="T">
        /// Expected Type if the Field value.
        /// </typeparam>
        /// <param name="input">
        /// Specifies the work item to retrieve the field value from.
        /// </param>
        /// <param name="toGetValue">
        /// Specifies the Field to retrieve.
        /// </param>
        /// <param name="defaultValue">
        /// Specifies the default value if the field does not exists, has no value or the value is not in the expected type.
        /// </param>
        /// <returns>
        /// The value which is defined by the specified field or defaultValue otherwise.
        /// </returns>
        public static T TryGetValue<T>(this WorkItem input, SchemaBase toGetValue, T defaultValue)
        {
            return TryGetValue(input, toGetValue.SchemaMappedName, defaultValue);
        }

        /// <summary>
        /// Tries to evaluate a value for the given work item.
        /// If the item-field is not found or the value is not convertable
        /// the given default value is returned.
        /// </summary>
        /// <typeparam name="T">
        /// Expected Type if the Field value.
        /// </typeparam>
        /// <param name="input">
        /// Specifies the work item to retrieve the field value from.
        /// </param>
        /// <param name="toGetValue">
        /// Specifies the Field to retrieve.
        /// </param>
        /// <param name="defaultValue">
        /// Specifies the default value if the field does not exists, has no value or the value is not in the expected type.
        /// </param>
        /// <returns>
        /// The value which is defined by the specified field or defaultValue otherwise.
        /// </returns>
        public static T TryGetValue<T>(this WorkItem input, string toGetValue, T defaultValue)
        {
            PreCondition.AssertNotNull(input, "input");

            if (toGetValue != null)
            {
                // A null field from TryGetField is passed on and turns into defaultValue.
                return TryGetValue(input, TryGetField(input, toGetValue), defaultValue);
            }

            return defaultValue;
        }

        /// <summary>
        /// Tries to set a value for the given field an work item.
        /// </summary>
        /// <param name="input">
        /// Specifies the work item to set the value for.
        /// </param>
        /// <param name="toSetValue">
        /// Specifies the  field to set the value for.
        /// </param>
        /// <param name="fieldValue">
        /// Specifies the value to set.
        /// </param>
        public static void TrySetValue(this WorkItem input, SchemaBase toSetValue, object fieldValue)
        {
            PreCondition.AssertNotNull(input, "input");
            PreCondition.AssertNotNull(toSetValue, "toSetValue");

            Field field = input.TryGetField(toSetValue);
            // Missing and read-only fields are skipped silently; the caller is not told that
            // nothing was written.
            if (field != null && !TfsField.IsReadOnly(field))
            {
                field.Value = fieldValue;
            }
        }

        /// <summary>
        /// Tries to retrieve a value from the specified field on work item.
        /// </summary>
        /// <typeparam name="T">
        /// Expected return value type.
        /// </typeparam>
        /// <param name="input">
        /// The input.
        /// </param>
        /// <param name="field">
        /// The field.
        /// </param>
        /// <param name="defaultValue">
        /// The default value.
        /// </param>
        /// <returns>
        /// The T value or default value if not available or wrong type.
        /// </returns>
        private static T TryGetValue<T>(this WorkItem input, Field field, T defaultValue)
        {
            PreCondition.AssertNotNull(input, "input");

            if (field != null)
            {
                object fieldValue = field.Value;
                // Only an exact type match is returned; no conversion is tried, so an int field
                // read as long yields defaultValue, and a null value always yields defaultValue.
                if (fieldValue is T)
                {
                    return (T)fieldValue;
                }
            }

            return defaultValue;
        }
    }
}
