/*
 * Collects Scrum states by name and gives each a sequential id in the order it was first added.
 * Lookup by name throws ScrumStateException for unknown names, while lookup by id throws
 * InvalidOperationException when no state matches. Enumeration returns states sorted by id, which
 * is their insertion order. Only code in the same assembly can create the mapper or add states.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.BL.DM.Properties;

namespace ScrumTable.BL.DM.DataManagement
{
    public class ScrumStateException : Exception
    {
        internal ScrumStateException(string state)
            : base(string.Format(Resources.ExcScrStateInvalid, state))
        {

        }
    }
    
    public class ScrumStateMapper : IEnumerable<ScrumState>
    {
        private readonly Dictionary<string, ScrumState> _mappings = new Dictionary<string, ScrumState>();

        public int Count { get { return _mappings.Count; } }
        

        public ScrumState this[string name]
        {
            get
            {
                if(! _mappings.ContainsKey(name))
                {
                    throw new ScrumStateException(name);
                }

                return _mappings[name]; 
            }
        }


        public ScrumState this[int id]
        {
            // First throws InvalidOperationException if no state has this id.
            get { return _mappings.Values.First(state => state.Id == id); }
        }




        internal ScrumStateMapper()
        { }





        public bool Contains(ScrumState state)
        {
            return (state != null) && _mappings.ContainsValue(state);
        }


        public bool ContainsName(string state)
        {
            return (state != null) && _mappings.ContainsKey(state);
        }


        public IEnumerator<ScrumState> GetEnumerator()
        {
            // Sorting by Id gives insertion order, which dictionary value order does not promise.
            return _mappings.Values.OrderBy(state => state.Id).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }



        internal void TryAddState(string stateName)
        {
            // Null is rejected, but an empty name is accepted as a state.
            PreCondition.AssertNotNull(stateName, "StateName");

            if (!_mappings.ContainsKey(stateName))
            {
                // The id is the count before insertion, so the first state gets 0 and the second
                // 1; repeated names are ignored and keep their first id.
                _mappings[stateName] = new ScrumState(stateName, _mappings.Values.Count);
            }
        }
    }
}
