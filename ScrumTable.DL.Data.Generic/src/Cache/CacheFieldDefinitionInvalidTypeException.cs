/*
 * Exception for a rejected field value; its message fills a resource format string with the value,
 * an error context, the field name and the field type.
 */
using System;

namespace ScrumTable.DL.Data.Generic.Cache
{
    public class CacheFieldDefinitionInvalidTypeException : Exception
    {
        internal CacheFieldDefinitionInvalidTypeException(object invalidValue, string errorContext, string fieldName, Type fieldType)
            : base(string.Format(Properties.Resources.ExcInvalidWiFieldDefType, invalidValue, errorContext, fieldName, fieldType))
        { }
    }
}
