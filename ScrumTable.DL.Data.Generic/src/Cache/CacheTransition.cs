namespace ScrumTable.DL.Data.Generic.Cache
{
    /// <summary>
    /// A move of a workflow from one state to another; From is empty for the move into the
    /// first state.
    /// </summary>
    public class CacheTransition : CacheElementBase
    {
        internal CacheTransition(string uniqueId, string from, string to)
            : base(uniqueId, -1, string.Format("{0} - {1}", from, to), -1)
        {
            From = from ?? string.Empty;
            To = to ?? string.Empty;
        }

        public string From { get; private set; }

        public string To { get; private set; }
    }
}
