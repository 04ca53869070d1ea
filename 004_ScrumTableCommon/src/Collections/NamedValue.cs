namespace ScrumTable.Common.Collections
{
    /// <summary>
    /// A value and the name it is shown by, e.g. a report parameter's label and value.
    /// </summary>
    public class NamedValue
    {
        public NamedValue(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }

        public override bool Equals(object obj)
        {
            NamedValue other = obj as NamedValue;
            return other != null && other.Name == Name && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).GetHashCode() ^ (Value ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            return Name ?? Value;
        }
    }
}
