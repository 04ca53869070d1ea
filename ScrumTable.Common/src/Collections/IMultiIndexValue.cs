using System;
using System.Collections.Generic;

namespace ScrumTable.Common.Collections
{
    /// <summary>
    /// A value found by several keys: each pair names an index field and the value's key in it.
    /// </summary>
    public interface IMultiIndexValue
    {
        IEnumerable<Pair<String, Object>> IndexFieldValues { get; }
    }
}
