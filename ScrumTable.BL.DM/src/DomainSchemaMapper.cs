/*
 * Maps domain schema names to the property names they back, each with an optional predicate that
 * decides whether a change can be undone. Entries are stored under the schema's SchemaName, so
 * lookups by schema object and by plain name share one table. The indexer and CanUndo both throw
 * InvalidOperationException for a name that has not been added.
 */
using System;
using System.Collections.Generic;
using ScrumTable.Common;
using ScrumTable.DL.Data.Schema;
using ScrumTable.BL.DM.Properties;
using System.Collections;


namespace ScrumTable.BL.DM.DataManagement
{
    public class DomainSchemaMapper
    {
        /// <summary>
        /// Keyed by SchemaName; adding the same name again replaces the earlier mapping.
        /// </summary>
        private readonly IDictionary<string, Mapping> _schemaToPropertyMapping;


        public string this[string schema]
        {
            get
            {
                PreCondition.AssertNotNullOrEmpty(schema, "schema");

                // Turns an unknown name into an InvalidOperationException with a resource message
                // rather than the dictionary's own key error.
                EnsureSchemaAvailable(schema);
                return _schemaToPropertyMapping[schema].PropertyName;
            }
        }




        public DomainSchemaMapper()
        {
            _schemaToPropertyMapping = new Dictionary<string,Mapping>();
        }



        public void Add(SchemaBase schema, string propertyName, Func<object, object, bool> canUndoAction = null)
        {
            PreCondition.AssertNotNull(schema, "schema");
            PreCondition.AssertNotNullOrEmpty(propertyName, "propertyName");


            // Indexer assignment, so a duplicate schema name overwrites instead of throwing.
            _schemaToPropertyMapping[schema.SchemaName] = new Mapping()
                {
                    PropertyName = propertyName,
                    CanUndoAction = canUndoAction

                };
        }
        
        public void Add(SchemaBase schema, string propertyName, bool canUndo)
        {
            Func<object, object, bool> canUndoAction = null;
            if (canUndo)
            {
                // True gives a predicate that ignores both values and always allows undo; false
                // leaves it null, which CanUndo reads as not undoable.
                canUndoAction = (originalVal, newVal) => true;
            }

            Add(schema, propertyName, canUndoAction);
      
        }

        public bool ContainsSchema(string schema)
        {
            // The dictionary's ContainsKey throws ArgumentNullException for a null name.
            return _schemaToPropertyMapping.ContainsKey(schema);
        }
        
        public bool CanUndo(SchemaBase schema,  object currentValue, object newValue)
        {
            EnsureSchemaAvailable(schema.SchemaName);

            // A null predicate yields false without being called; for example, a schema added with
            // canUndo false always returns false here.
            return _schemaToPropertyMapping[schema.SchemaName].CanUndoAction != null
                   && _schemaToPropertyMapping[schema.SchemaName].CanUndoAction(currentValue, newValue);
        }





        private void EnsureSchemaAvailable(string schema)
        {
            if (!ContainsSchema(schema))
            {
                throw new InvalidOperationException(string.Format(Resources.ExcDmnMapperNotDefined, schema));
            }
        }




        
        private class Mapping
        {
            public Func<object, object, bool> CanUndoAction { get; set; }
            public string PropertyName { get; set; }
        }
    }
}
