/*
 * Keeps an attachment's description and URI as tracked values, next to the unique id, id and name
 * held by the base element. A null name becomes an empty string.
 */
using System;

namespace ScrumTable.DL.Data.Generic.Cache
{
    /// <summary>
    /// A file attached to a work item.
    /// </summary>
    public class CacheAttachment : CacheElementBase
    {
        private const string DescriptionPropertyName = "Description";
        private const string UriPropertyName = "Uri";

        internal CacheAttachment(string uniqueId, int id, string name, string description, Uri uri)
            : base(uniqueId, id, name ?? string.Empty, -1)
        {
            // The constructor seeds the tracked values directly through Values. The property
            // setters instead record changes through TrackValueChange.
            Values.SetTrackedValue(DescriptionPropertyName, null, description);
            Values.SetTrackedValue(UriPropertyName, null, uri);
        }

        public string Description
        {
            get { return Values.TryGetTrackedValue<string>(DescriptionPropertyName); }
            set { TrackValueChange(DescriptionPropertyName, value); }
        }

        public Uri Uri
        {
            get { return Values.TryGetTrackedValue<Uri>(UriPropertyName); }
            set { TrackValueChange(UriPropertyName, value); }
        }

        protected override CacheElementBase CreateCloneInstance()
        {
            // A clone gets the same unique id and id as its source and is built from its current
            // property values.
            return new CacheAttachment(UniqueId, Id, Name, Description, Uri);
        }
    }
}
