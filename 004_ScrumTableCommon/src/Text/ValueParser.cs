using System.Collections.Generic;
using System.Linq;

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
            return string.Join(Separator, values.ToArray());
        }
    }
}
