using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.DL.Data.Generic.Cache
{
    /// <summary>
    /// The moves between the states of a work item type, and the state a new work item starts in
    /// (the transition from no state, which is not one of the moves).
    /// </summary>
    public class CacheWorkflow : CacheElementBase
    {
        internal CacheWorkflow(string uniqueId, IEnumerable<CacheTransition> transitions, SchemaBase stateSchema, bool isStrict)
            : base(uniqueId, -1, string.Empty, -1)
        {
            PreCondition.AssertNotNull(stateSchema, "stateSchema");

            StateSchema = stateSchema;
            IsStrict = isStrict;
            List<CacheTransition> allTransitions = (transitions ?? new CacheTransition[0]).ToList();
            CacheTransition start = allTransitions.FirstOrDefault(transition => transition.From == string.Empty);
            TransitionStart = (start != null) ? start.To : allTransitions.Select(transition => transition.From).FirstOrDefault();
            Transitions = new CacheElementList<CacheTransition>(allTransitions.Where(transition => transition.From != string.Empty), this, CacheElementCompareMethod.UniqueId);
        }

        public SchemaBase StateSchema { get; private set; }

        public bool IsStrict { get; private set; }

        public CacheElementList<CacheTransition> Transitions { get; private set; }

        /// <summary>
        /// The state a new work item starts in: where the transition from no state leads.
        /// </summary>
        public string TransitionStart { get; private set; }
    }
}
