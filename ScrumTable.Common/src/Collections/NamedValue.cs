namespace ScrumTable.Common.Collections
{
    /// <summary>
    /// A value and the name it is shown by, e.g. a report parameter's label and value.
    /// </summary>
    public class NamedValue<T>
    {
        public NamedValue(string name, T value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public T Value { get; private set; }

        public override bool Equals(object obj)
        {
            NamedValue<T> other = obj as NamedValue<T>;
            return other != null && other.Name == Name && Equals(other.Value, Value);
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).GetHashCode() ^ (Value == null ? 0 : Value.GetHashCode());
        }

        public override string ToString()
        {
            return Name ?? (Value == null ? null : Value.ToString());
        }
    }

    /// <summary>
    /// A text value and the name it is shown by.
    /// </summary>
    public class NamedValue : NamedValue<string>
    {
        public NamedValue(string name, string value) : base(name, value)
        {
        }
    }
}
