using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.DL.Data.Generic.Cache
{
    /// <summary>
    /// The states of a work item type and the moves between them. A strict workflow allows only
    /// its transitions.
    /// </summary>
    public class CacheWorkflow : CacheElementBase
    {
        internal CacheWorkflow(string uniqueId, IEnumerable<CacheTransition> transitions, SchemaBase stateSchema, bool isStrict)
            : base(uniqueId, -1, string.Empty, -1)
        {
            PreCondition.AssertNotNull(stateSchema, "stateSchema");

            StateSchema = stateSchema;
            IsStrict = isStrict;
            Transitions = new CacheElementList<CacheTransition>(transitions, this, CacheElementCompareMethod.UniqueId);
        }

        public SchemaBase StateSchema { get; private set; }

        public bool IsStrict { get; private set; }

        public CacheElementList<CacheTransition> Transitions { get; private set; }

        /// <summary>
        /// The state a new work item starts in: where the transition from no state leads.
        /// </summary>
        public string TransitionStart
        {
            get
            {
                CacheTransition start = Transitions.FirstOrDefault(transition => transition.From == string.Empty)
                    ?? Transitions.FirstOrDefault();
                return (start == null) ? null : start.To;
            }
        }

        protected override CacheElementBase CreateCloneInstance()
        {
            return new CacheWorkflow(UniqueId, Transitions.Select(transition => (CacheTransition)transition.Clone()).ToList(), StateSchema, IsStrict);
        }
    }
}
