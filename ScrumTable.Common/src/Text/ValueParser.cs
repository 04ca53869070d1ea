using System.Collections.Generic;

namespace ScrumTable.Common.Text
{
    /// <summary>
    /// Writes the values of a setting as one text, separated by semicolons.
    /// </summary>
    public class ValueParser
    {
        private const string Separator = ";";

        public static readonly ValueParser Default = new ValueParser();

        public string ToString(ICollection<string> values)
        {
            PreCondition.AssertNotNull(values, "values");
            return StringUtil.Join(values, Separator);
        }
    }
}
