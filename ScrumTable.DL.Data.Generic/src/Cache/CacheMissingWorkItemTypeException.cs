using System;
using ScrumTable.DL.Data.Generic.Properties;

namespace ScrumTable.DL.Data.Generic.Cache
{
    /// <summary>
    /// A project lacks a work item type the program needs (user story, task or bug).
    /// </summary>
    public class CacheMissingWorkItemTypeException : Exception
    {
        internal CacheMissingWorkItemTypeException(string typeName)
            : base(string.Format(Resources.ExcMissingWiType, typeName))
        {
        }
    }
}
