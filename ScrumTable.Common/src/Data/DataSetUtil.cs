/*
 * DataSet helpers that list the tables as a typed collection and add a named table only when none
 * of that name exists.
 */
using System.Collections.Generic;
using System.Data;
using ScrumTable.Common.Collections;

namespace ScrumTable.Common.Data
{
    public static class DataSetUtil
    {
        public static ICollection<DataTable> GetTables(this DataSet thisPtr)
        {
            PreCondition.AssertNotNull(thisPtr, "thisPtr");
            return thisPtr.Tables.Convert<DataTable>();
        }

        public static void EnsureDataTable(this DataSet thisPtr, string name)
        {
            PreCondition.AssertNotNull(thisPtr, "thisPtr");
            PreCondition.AssertNotNullOrEmpty(name, "name");

            // The lookup is by name, so repeated calls with the same name add the table only once.
            if (!thisPtr.Tables.Contains(name))
            {
                thisPtr.Tables.Add(new DataTable(name));
            }
        }
    }
}
