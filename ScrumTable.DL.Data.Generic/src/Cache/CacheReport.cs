/*
 * Holds one cached report: its path, full URI, extra command arguments and a list of named-value
 * field definitions. A null path, URI or argument string is replaced with an empty value at
 * construction, so readers never get null for these.
 */
using System;
using System.Collections.Generic;
using ScrumTable.Common;
using ScrumTable.Common.Collections;

namespace ScrumTable.DL.Data.Generic.Cache
{
    public class CacheReport : CacheElementBase
    {
        public string Path { get; private set; }
        public Uri FullPath { get; private set; }
        public string PostCommandArguments { get; private set; }
        public ICacheElementList<CacheFieldDefinition<NamedValue>> FieldDefinitions { get; private set; }

        internal CacheReport(string unqiueId, string name, string path, Uri fullPath, string postCommandArguments, IEnumerable<CacheFieldDefinition<NamedValue>> fieldDefinitions)
            : base(unqiueId, -1, name, -1, -1)
        {
            this.Path = path ?? string.Empty;
            this.FullPath = fullPath ?? UriUtil.Empty;
            this.PostCommandArguments = postCommandArguments ?? string.Empty;
            // The list takes this report as its owner and compares its elements by unique id.
            this.FieldDefinitions = new CacheElementList<CacheFieldDefinition<NamedValue>>(fieldDefinitions, this, CacheElementCompareMethod.UniqueId);
        }
    }
}
