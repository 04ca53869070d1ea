/*
 * Extension methods on DataTable: a primary key check and typed sequences of its rows and columns,
 * each asserting first that the table is not null.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;

namespace ScrumTable.Common.Data
{
    public static class DataTableUtil
    {
        public static Boolean HasPrimaryKey(this DataTable thisPtr)
        {
            PreCondition.AssertNotNull(thisPtr, "thisPtr");

            // A null PrimaryKey array and an empty one both count as having no key.
            return (thisPtr.PrimaryKey != null) && (thisPtr.PrimaryKey.Length > 0);
        }

        public static IEnumerable<DataRow> GetRows(this DataTable thisPtr)
        {
            PreCondition.AssertNotNull(thisPtr, "thisPtr");

            return thisPtr.Rows.Cast<DataRow>();
        }

        public static IEnumerable<DataColumn> GetColumns(this DataTable thisPtr)
        {
            PreCondition.AssertNotNull(thisPtr, "thisPtr");

            return thisPtr.Columns.Cast<DataColumn>();
        }
    }
}
