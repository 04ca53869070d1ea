/*
 * Declares the version 1 element schemata. Each class is a SchemaBase for one kind of element,
 * itself typed as object, and its constructor registers the element's fields by name and value
 * type through AddField. The schema AddField returns for each field is kept in a property that
 * only the constructor sets. Every constructor is internal and takes the parent schema, so code in
 * this assembly, such as ScrumTableV1Schema, builds one of each and passes itself as the parent.
 * Callers then reach a field as a typed member, for example UserStorySchema.StoryPoints, instead
 * of by a name string, and that SchemaBase can serve as a key in SchemaMapper.
 */
using System;
using System.Collections;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Data;

namespace ScrumTable.DL.Data.Schema.ScrumTableV1
{
    /// <summary>
    /// The schema of the projects.
    /// </summary>
    public class ProjectSchema : SchemaBase
    {
        /// <summary>
        /// The element's own value type is object because it groups fields rather than holding one
        /// value; every element class in this file does the same.
        /// </summary>
        internal ProjectSchema(SchemaBase parent) : base(parent, "Project", typeof(object))
        {
            // The returned field schema is stored so that callers can use the field without
            // looking it up by name.
            Name = AddField("Name", typeof(string));
        }

        public SchemaBase Name { get; private set; }
    }

    /// <summary>
    /// The schema of the iterations (sprints) of a project.
    /// </summary>
    public class IterationSchema : SchemaBase
    {
        internal IterationSchema(SchemaBase parent) : base(parent, "Iteration", typeof(object))
        {
            Name = AddField("Name", typeof(string));
            // Start and end are separate DateTime fields, and nothing here checks that StartTime
            // comes before EndTime.
            StartTime = AddField("StartTime", typeof(DateTime));
            EndTime = AddField("EndTime", typeof(DateTime));
        }

        public SchemaBase Name { get; private set; }

        public SchemaBase StartTime { get; private set; }

        public SchemaBase EndTime { get; private set; }
    }

    /// <summary>
    /// The schema of the user stories.
    /// </summary>
    public class UserStorySchema : SchemaBase
    {
        internal UserStorySchema(SchemaBase parent) : base(parent, "UserStory", typeof(object))
        {
            Name = AddField("Name", typeof(string));
            Description = AddField("Description", typeof(string));
            State = AddField("State", typeof(string));
            // MemberId holds a ValueChain<string>, the same chain type DataObjectIndex uses for
            // the ids from the root object down, so a member is referred to by a chain and not by
            // a single id string.
            MemberId = AddField("MemberId", typeof(ValueChain<string>));
            // Ranking is a double, as it is in TaskSchema and BugSchema, so a value can always
            // fall between two existing ranks.
            Ranking = AddField("Ranking", typeof(double));
            // Story points are doubles as well, so fractional values such as 0.5 fit.
            StoryPoints = AddField("StoryPoints", typeof(double));
        }

        public SchemaBase Name { get; private set; }

        public SchemaBase Description { get; private set; }

        public SchemaBase State { get; private set; }

        public SchemaBase MemberId { get; private set; }

        public SchemaBase Ranking { get; private set; }

        public SchemaBase StoryPoints { get; private set; }
    }

    /// <summary>
    /// The schema of the tasks of a user story.
    /// </summary>
    public class TaskSchema : SchemaBase
    {
        internal TaskSchema(SchemaBase parent) : base(parent, "Task", typeof(object))
        {
            Name = AddField("Name", typeof(string));
            Description = AddField("Description", typeof(string));
            State = AddField("State", typeof(string));
            MemberId = AddField("MemberId", typeof(ValueChain<string>));
            Ranking = AddField("Ranking", typeof(double));
            Estimate = AddField("Estimate", typeof(double));
            // Priority is the only int field among the work item schemata; Estimate, RemainingWork
            // and CompletedWork are doubles.
            Priority = AddField("Priority", typeof(int));
            RemainingWork = AddField("RemainingWork", typeof(double));
            CompletedWork = AddField("CompletedWork", typeof(double));
        }

        public SchemaBase Name { get; private set; }

        public SchemaBase Description { get; private set; }

        public SchemaBase State { get; private set; }

        public SchemaBase MemberId { get; private set; }

        public SchemaBase Ranking { get; private set; }

        public SchemaBase Estimate { get; private set; }

        public SchemaBase Priority { get; private set; }

        public SchemaBase RemainingWork { get; private set; }

        public SchemaBase CompletedWork { get; private set; }
    }

    /// <summary>
    /// The schema of the bugs.
    /// </summary>
    public class BugSchema : SchemaBase
    {
        internal BugSchema(SchemaBase parent) : base(parent, "Bug", typeof(object))
        {
            Name = AddField("Name", typeof(string));
            Description = AddField("Description", typeof(string));
            State = AddField("State", typeof(string));
            MemberId = AddField("MemberId", typeof(ValueChain<string>));
            Ranking = AddField("Ranking", typeof(double));
            // Bugs carry Severity as a string and have no story point or effort fields.
            Severity = AddField("Severity", typeof(string));
        }

        public SchemaBase Name { get; private set; }

        public SchemaBase Description { get; private set; }

        public SchemaBase State { get; private set; }

        public SchemaBase MemberId { get; private set; }

        public SchemaBase Ranking { get; private set; }

        public SchemaBase Severity { get; private set; }
    }

    /// <summary>
    /// The schema of the team members.
    /// </summary>
    public class MemberSchema : SchemaBase
    {
        internal MemberSchema(SchemaBase parent) : base(parent, "Member", typeof(object))
        {
            Name = AddField("Name", typeof(string));
            EMail = AddField("EMail", typeof(string));
            // PictureUri is typed Uri, not string, as are ReportSchema.FullPath and
            // AttachmentSchema.Uri.
            PictureUri = AddField("PictureUri", typeof(Uri));
            HasLoginData = AddField("HasLoginData", typeof(bool));
            // TeamIds uses ValueChain<string>, like MemberId in the work item schemata, so the
            // member's teams travel as one chain value.
            TeamIds = AddField("TeamIds", typeof(ValueChain<string>));
        }

        public SchemaBase Name { get; private set; }

        public SchemaBase EMail { get; private set; }

        public SchemaBase PictureUri { get; private set; }

        public SchemaBase HasLoginData { get; private set; }

        public SchemaBase TeamIds { get; private set; }
    }

    /// <summary>
    /// The schema of the teams.
    /// </summary>
    public class TeamSchema : SchemaBase
    {
        internal TeamSchema(SchemaBase parent) : base(parent, "Team", typeof(object))
        {
            Name = AddField("Name", typeof(string));
        }

        public SchemaBase Name { get; private set; }
    }

    /// <summary>
    /// The schema of the reports of a project.
    /// </summary>
    public class ReportSchema : SchemaBase
    {
        internal ReportSchema(SchemaBase parent) : base(parent, "Report", typeof(object))
        {
            Name = AddField("Name", typeof(string));
            // Path is a plain string while FullPath is a Uri, so the two fields carry the location
            // in different forms.
            Path = AddField("Path", typeof(string));
            FullPath = AddField("FullPath", typeof(Uri));
            PostCommandArguments = AddField("PostCommandArguments", typeof(string));
        }

        public SchemaBase Name { get; private set; }

        public SchemaBase Path { get; private set; }

        public SchemaBase FullPath { get; private set; }

        public SchemaBase PostCommandArguments { get; private set; }
    }

    /// <summary>
    /// The schema of the files attached to a work item.
    /// </summary>
    public class AttachmentSchema : SchemaBase
    {
        internal AttachmentSchema(SchemaBase parent) : base(parent, "Attachment", typeof(object))
        {
            Name = AddField("Name", typeof(string));
            Description = AddField("Description", typeof(string));
            Uri = AddField("Uri", typeof(Uri));
        }

        public SchemaBase Name { get; private set; }

        public SchemaBase Description { get; private set; }

        public SchemaBase Uri { get; private set; }
    }

    /// <summary>
    /// The schema of the work item types.
    /// </summary>
    public class TypeSchema : SchemaBase
    {
        internal TypeSchema(SchemaBase parent) : base(parent, "Type", typeof(object))
        {
            Name = AddField("Name", typeof(string));
            // States is typed only as IEnumerable, so the schema does not fix the type of its
            // items.
            States = AddField("States", typeof(IEnumerable));
            HasStrictWorkflow = AddField("HasStrictWorkflow", typeof(bool));
        }

        public SchemaBase Name { get; private set; }

        public SchemaBase States { get; private set; }

        public SchemaBase HasStrictWorkflow { get; private set; }
    }

    /// <summary>
    /// The schema of the state transitions of a workflow.
    /// </summary>
    public class TransitionSchema : SchemaBase
    {
        internal TransitionSchema(SchemaBase parent) : base(parent, "Transition", typeof(object))
        {
            Name = AddField("Name", typeof(string));
            // From and To are strings, the same type as the State fields of the work item
            // schemata.
            From = AddField("From", typeof(string));
            To = AddField("To", typeof(string));
        }

        public SchemaBase Name { get; private set; }

        public SchemaBase From { get; private set; }

        public SchemaBase To { get; private set; }
    }

    /// <summary>
    /// The schema of the field definitions (meta data) of a type.
    /// </summary>
    public class MetaSchema : SchemaBase
    {
        /// <summary>
        /// MetaSchema mirrors the attributes of a SchemaNode in a schemata file: Name, MappedName,
        /// DisplayName, DefaultValue and AllowedValues appear in both.
        /// </summary>
        internal MetaSchema(SchemaBase parent) : base(parent, "Meta", typeof(object))
        {
            Name = AddField("Name", typeof(string));
            MappedName = AddField("MappedName", typeof(string));
            DisplayName = AddField("DisplayName", typeof(string));
            AllowedValues = AddField("AllowedValues", typeof(IEnumerable));
            // DefaultValue is typed object so that a default of any field type fits, whereas
            // SchemaNode.DefaultValue is a string.
            DefaultValue = AddField("DefaultValue", typeof(object));
            // FieldType holds a System.Type, while FieldTypeFormat holds a
            // ScrumTable.Common.Data.DataType value, which SchemaNode.DataType gives by name.
            FieldType = AddField("FieldType", typeof(Type));
            FieldTypeFormat = AddField("FieldTypeFormat", typeof(DataType));
            // Like AllowedValues, SuggestedValues is only an IEnumerable with no fixed item type.
            SuggestedValues = AddField("SuggestedValues", typeof(IEnumerable));
        }

        public SchemaBase Name { get; private set; }

        public SchemaBase MappedName { get; private set; }

        public SchemaBase DisplayName { get; private set; }

        public SchemaBase AllowedValues { get; private set; }

        public SchemaBase DefaultValue { get; private set; }

        public SchemaBase FieldType { get; private set; }

        public SchemaBase FieldTypeFormat { get; private set; }

        public SchemaBase SuggestedValues { get; private set; }
    }
}
