using System;
using System.Globalization;

namespace ScrumTable.DL.Data.Excel.Services.Excel
{
    /// <summary>
    /// The readable references the cells of a workbook link rows by: the row's id and name, e.g.
    /// "12: Log in with a PIN".
    /// </summary>
    internal static class RefIdConverter
    {
        private const string Separator = ": ";

        internal static string ToRefId(int id, string name)
        {
            return id.ToString(CultureInfo.InvariantCulture) + Separator + name;
        }

        /// <summary>
        /// The id a reference starts with; -1 where it starts with none.
        /// </summary>
        internal static int FromRefId(string refId)
        {
            if (string.IsNullOrEmpty(refId))
            {
                return -1;
            }
            int separator = refId.IndexOf(Separator, StringComparison.Ordinal);
            int id;
            return int.TryParse((separator < 0) ? refId : refId.Substring(0, separator), NumberStyles.Integer, CultureInfo.InvariantCulture, out id) ? id : -1;
        }
    }
}
