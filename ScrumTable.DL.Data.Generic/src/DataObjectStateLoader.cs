/*
 * Takes a snapshot of a data object's values and writes a snapshot back. LoadStateFrom reads each
 * named value into a dictionary; by default it reads every schema of the object. The result also
 * keeps the object's Id, OrderIndex and schema. SaveStateTo writes back only the values that
 * differ from the object's current ones, and it calls hooks before and after each write so the
 * caller can react per schema.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.DL.Data.Generic
{
    /// <summary>
    /// Reads the values of a data object by schema name into a state, and writes a state back.
    /// </summary>
    internal class DataObjectStateLoader
    {
        internal IDataObjectState LoadStateFrom(IDataObject dataObject)
        {
            PreCondition.AssertNotNull(dataObject, "dataObject");
            // The default names are those of all child schemata of the object's schema.
            return LoadStateFrom(dataObject, dataObject.Schema.Schemata.Select(schema => schema.SchemaName).ToArray());
        }

        /// <summary>
        /// The named values the data object can read; names it cannot read are left out.
        /// </summary>
        internal IDataObjectState LoadStateFrom(IDataObject dataObject, params string[] valueNames)
        {
            PreCondition.AssertNotNull(dataObject, "dataObject");
            PreCondition.AssertNotNull(valueNames, "valueNames");

            IDictionary<string, object> state = new Dictionary<string, object>();
            foreach (string valueName in valueNames)
            {
                try
                {
                    // If the indexer throws ArgumentException or InvalidOperationException, that
                    // name is skipped, so the state can hold fewer keys than were asked for. A
                    // name given twice just stores the same value again.
                    state[valueName] = dataObject[valueName];
                }
                catch (ArgumentException)
                {
                }
                catch (InvalidOperationException)
                {
                }
            }
            // Id and OrderIndex are recorded here, but SaveStateTo writes back only the values in
            // State.
            return new DataObjectState(dataObject.Id, dataObject.OrderIndex, state, dataObject.Schema);
        }

        internal void SaveStateTo(IDataObject dataObject, IDataObjectState state)
        {
            // The hooks do nothing, so only the values themselves change.
            SaveStateTo(dataObject, state, schema => { }, schema => { });
        }

        /// <summary>
        /// Writes each value of the state that differs from the data object's own.
        /// </summary>
        internal void SaveStateTo(IDataObject dataObject, IDataObjectState state, Action<SchemaBase> beforeValueSet, Action<SchemaBase> afterValueSet)
        {
            PreCondition.AssertNotNull(dataObject, "dataObject");
            PreCondition.AssertNotNull(state, "state");

            foreach (KeyValuePair<string, object> value in state.State)
            {
                SchemaBase schema = dataObject.Schema[value.Key];
                // The static object.Equals treats two nulls as equal and compares boxed values by
                // value, so a stored int 3 against a current int 3 causes no write and no hook
                // call.
                if (Equals(dataObject[value.Key], value.Value))
                {
                    continue;
                }
                // The hooks run only for values that are actually written, and each hook gets the
                // schema the value belongs to.
                beforeValueSet(schema);
                dataObject[value.Key] = value.Value;
                afterValueSet(schema);
            }
        }

        private class DataObjectState : IDataObjectState
        {
            internal DataObjectState(string id, double orderIndex, IDictionary<string, object> state, SchemaBase schema)
            {
                Id = id;
                OrderIndex = orderIndex;
                State = state;
                Schema = schema;
            }

            public string Id { get; private set; }

            public double OrderIndex { get; private set; }

            public IDictionary<string, object> State { get; private set; }

            public SchemaBase Schema { get; private set; }
        }
    }
}
