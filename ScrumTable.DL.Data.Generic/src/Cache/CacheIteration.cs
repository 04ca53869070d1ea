/*
 * Describes an iteration whose start and end dates live in the base class's tracked value store
 * rather than in fields. The constructor loads them as untracked values, the setters route edits
 * through TrackValueChange, and cloning rebuilds a new instance from the current values.
 */
using System;

namespace ScrumTable.DL.Data.Generic.Cache
{
    /// <summary>
    /// An iteration (sprint) of a project with its path and dates.
    /// </summary>
    public class CacheIteration : CacheElementBase
    {
        private const string StartTimePropertyName = "StartTime";
        private const string EndTimePropertyName = "EndTime";

        internal CacheIteration(string uniqueId, int id, double orderIndex, string name, string path, DateTime startTime, DateTime endTime)
            : base(uniqueId, id, name ?? string.Empty, -1, orderIndex)
        {
            Path = path ?? string.Empty;
            BackEndId = uniqueId;
            // SetTrackedValue records the date as its loaded value, so a new iteration starts with
            // no tracked changes.
            Values.SetTrackedValue(StartTimePropertyName, default(DateTime), startTime);
            Values.SetTrackedValue(EndTimePropertyName, default(DateTime), endTime);
        }

        public string Path { get; private set; }

        public DateTime StartTime
        {
            // Reads default(DateTime) when no DateTime is stored under the name.
            get { return Values.TryGetTrackedValue<DateTime>(StartTimePropertyName); }
            set { TrackValueChange(StartTimePropertyName, value); }
        }

        public DateTime EndTime
        {
            get { return Values.TryGetTrackedValue<DateTime>(EndTimePropertyName); }
            set { TrackValueChange(EndTimePropertyName, value); }
        }

        protected override CacheElementBase CreateCloneInstance()
        {
            // The clone's constructor stores the current dates with SetTrackedValue, so the
            // constructor itself marks neither date as changed in the new instance.
            return new CacheIteration(UniqueId, Id, OrderIndex, Name, Path, StartTime, EndTime);
        }
    }
}
