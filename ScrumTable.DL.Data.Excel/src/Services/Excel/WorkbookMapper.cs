using System.Data;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.Common.Excel;
using ScrumTable.Common.Excel.OpenXmlSdk.Extensions;
using ScrumTable.DL.Data.Schema;
using ScrumTable.DL.Data.Schema.ScrumTableV1;

namespace ScrumTable.DL.Data.Excel.Services.Excel
{
    /// <summary>
    /// The sheets of a workbook as the schema maps them: a sheet per element, named by the
    /// element's mapped name, with an "Id" column, a "RefId" column (the readable reference other
    /// sheets use), a column per field, and "ParentId" / "IterationId" columns that link work
    /// items and attachments. The "Settings" sheet lists the values a field takes (the default
    /// marked with "*"), a row per field starting with the field's name; the states of a type
    /// start with the type's state field full name, e.g. "Task.State".
    /// </summary>
    internal class WorkbookMapper
    {
        private const string SettingsSheetName = "Settings";
        private const string RefIdFieldName = "RefId";
        private const string ParentIdFieldName = "ParentId";
        private const string IterationIdFieldName = "IterationId";

        // Work items are linked by id across their sheets, so new tasks and bugs get ids of their
        // own ranges.
        private const int TaskIdSeed = 10000;
        private const int BugIdSeed = 20000;

        private readonly IWorkbookSerializer _serializer;
        private readonly ScrumTableV1Schema _schema;

        internal WorkbookMapper(IWorkbookSerializer serializer, ScrumTableV1Schema schema)
        {
            PreCondition.AssertNotNull(serializer, "serializer");
            PreCondition.AssertNotNull(schema, "schema");

            _serializer = serializer;
            _schema = schema;
            DataSet workbook = serializer.Deserialize();
            ProjectSheet = new SheetSchemaMapping(workbook, schema.ProjectSchema, 1);
            MembersSheet = new SheetSchemaMapping(workbook, schema.MemberSchema, 1);
            IterationsSheet = new SheetSchemaMapping(workbook, schema.IterationSchema, 1);
            UserStorySheet = new SheetSchemaMapping(workbook, schema.UserStorySchema, 1);
            TaskSheet = new SheetSchemaMapping(workbook, schema.TaskSchema, TaskIdSeed);
            BugSheet = new SheetSchemaMapping(workbook, schema.BugSchema, BugIdSeed);
            AttachmentsSheet = new SheetSchemaMapping(workbook, schema.AttachmentSchema, 1);
            SettingsSheet = new SheetMapping(workbook, SettingsSheetName, 1);
        }

        internal SheetSchemaMapping ProjectSheet { get; private set; }

        internal SheetSchemaMapping MembersSheet { get; private set; }

        internal SheetSchemaMapping IterationsSheet { get; private set; }

        internal SheetSchemaMapping UserStorySheet { get; private set; }

        internal SheetSchemaMapping TaskSheet { get; private set; }

        internal SheetSchemaMapping BugSheet { get; private set; }

        internal SheetSchemaMapping AttachmentsSheet { get; private set; }

        internal SheetMapping SettingsSheet { get; private set; }

        /// <summary>
        /// The name in the first row of the project sheet, else the workbook's file name.
        /// </summary>
        internal string ProjectName
        {
            get
            {
                DataRow project = ProjectSheet.IsContained ? ProjectSheet.Sheet.Rows.Cast<DataRow>().FirstOrDefault() : null;
                string name = (project == null) ? null : project.GetColumnValue<string>(_schema.ProjectSchema.Name.SchemaMappedName, null);
                return string.IsNullOrEmpty(name) ? System.IO.Path.GetFileNameWithoutExtension(_serializer.Moniker) : name;
            }
        }

        internal DataRow UserStoryTypeSettings
        {
            get { return GetSettings(_schema.UserStorySchema.State.SchemaFullName); }
        }

        internal DataRow TaskTypeSettings
        {
            get { return GetSettings(_schema.TaskSchema.State.SchemaFullName); }
        }

        internal DataRow BugTypeSettings
        {
            get { return GetSettings(_schema.BugSchema.State.SchemaFullName); }
        }

        internal string GetRefIdFieldName(SchemaBase schema)
        {
            return RefIdFieldName;
        }

        /// <summary>
        /// The column that links a task, bug or attachment to its parent; null for elements
        /// without parents.
        /// </summary>
        internal string GetParentIdFieldName(SchemaBase schema)
        {
            return (schema == _schema.TaskSchema || schema == _schema.BugSchema || schema == _schema.AttachmentSchema) ? ParentIdFieldName : null;
        }

        /// <summary>
        /// The column that links a work item to its iteration; null for other elements.
        /// </summary>
        internal string GetIterationIdFieldName(SchemaBase schema)
        {
            return (schema == _schema.UserStorySchema || schema == _schema.TaskSchema || schema == _schema.BugSchema) ? IterationIdFieldName : null;
        }

        /// <summary>
        /// The sheet of the work item type of the given (mapped) name.
        /// </summary>
        internal SheetSchemaMapping GetWorkItemSheetMapping(string typeName)
        {
            return new[] { UserStorySheet, TaskSheet, BugSheet }.FirstOrDefault(sheet => sheet.IsContained && sheet.Schema.SchemaMappedName == typeName);
        }

        internal void Save()
        {
            _serializer.Serialize();
        }

        private DataRow GetSettings(string fieldName)
        {
            return SettingsSheet.IsContained ? SettingsSheet.Sheet.SearchForRow(fieldName) : null;
        }
    }
}
