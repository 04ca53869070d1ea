namespace ScrumTable.DL.Data.Generic.Cache
{
    /// <summary>
    /// A team of a project; members name their teams by the team's reference name.
    /// </summary>
    public class CacheTeam : CacheElementBase
    {
        private readonly string _referenceName;

        internal CacheTeam(string uniqueId, int id, string name, string referenceName)
            : base(uniqueId, id, name ?? string.Empty, -1, id)
        {
            _referenceName = referenceName ?? Name;
        }

        public override string ReferenceName
        {
            get { return _referenceName; }
        }
    }
}
