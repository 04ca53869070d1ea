/*
 * Declares the metadata of a domain field (name, display name, type, format, allowed, default and
 * suggested values), plus a generic DomainMeta<T> that exposes its base's untyped values as T,
 * converting each through ChangeType<T>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Data;

namespace ScrumTable.BL.DM.DataManagement
{
  public interface IDomainMeta
  {
    string Name { get; }
    string DisplayName { get; }
    IEnumerable AllowedValues { get; }
    object DefaultValue { get; }
    Type FieldType { get; }
    DataType FieldTypeFormat { get; }
    IEnumerable SuggestedValues { get; }
  }

  public class DomainMeta<T> : DomainMeta
  {
    public IEnumerable<T> AllowedValuesTyped
    {
      // The conversion runs again on every read, and nothing is cached.
      get { return AllowedValues.Convert<T>(o => o.ChangeType<T>()); }
    }

    public T DefaultValueTyped
    {
      get { return DefaultValue.ChangeType<T>(); }
    }

    public IEnumerable<T> SuggestedValuesTyped
    {
      get { return SuggestedValues.Convert<T>(o => o.ChangeType<T>()); }
    }
  }
}
