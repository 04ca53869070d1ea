using System;
using ScrumTable.Common.Excel;

namespace ScrumTable.Common.Data
{
    /// <summary>
    /// The value of a worksheet cell with its hyperlink and its place in the sheet. Values are
    /// compared by their text, so a number read as 1.0 equals the id 1.
    /// </summary>
    public class DataValue : IComparable
    {
        public static readonly DataValue Empty = new DataValue(null, null, null);

        public DataValue(object value, Uri link, CellReference cellRef)
        {
            Value = value;
            Link = link;
            CellRef = cellRef;
        }

        public object Value { get; private set; }

        public Uri Link { get; private set; }

        public CellReference CellRef { get; private set; }

        /// <summary>
        /// A value without a place, to look a row up by.
        /// </summary>
        public static DataValue ToValue(object value)
        {
            return new DataValue(value, null, null);
        }

        public int CompareTo(object obj)
        {
            DataValue other = obj as DataValue;
            return string.CompareOrdinal(ToString(), (other == null) ? null : other.ToString());
        }

        public override bool Equals(object obj)
        {
            DataValue other = obj as DataValue;
            return other != null && ToString() == other.ToString();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return ObjectUtil.ConvertToString(Value) ?? string.Empty;
        }
    }
}
