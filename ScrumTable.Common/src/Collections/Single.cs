namespace ScrumTable.Common.Collections
{
    /// <summary>
    /// A single value that can be replaced, e.g. an entry of a list the user edits.
    /// </summary>
    public class Single<T>
    {
        public Single(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
