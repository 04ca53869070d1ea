using System.Xml.Serialization;

namespace ScrumTable.Common.Collections
{
    /// <summary>
    /// A range of rankings from Min up to (not including) Max; the null range holds the items
    /// that have no ranking.
    /// </summary>
    public class Range
    {
        public Range()
        {
        }

        public Range(bool isNullRange)
        {
            IsNullRange = isNullRange;
        }

        public Range(double min, double max)
        {
            Min = min;
            Max = max;
        }

        [XmlAttribute]
        public double Min { get; set; }

        [XmlAttribute]
        public double Max { get; set; }

        [XmlAttribute]
        public bool IsNullRange { get; set; }

        public bool IsInRange(double? value)
        {
            return IsNullRange ? !value.HasValue : value.HasValue && value.Value >= Min && value.Value < Max;
        }
    }
}
