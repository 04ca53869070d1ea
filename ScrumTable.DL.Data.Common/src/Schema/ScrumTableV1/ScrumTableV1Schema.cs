/*
 * Builds the root schema of version 1. The constructor copies the schemata file's name, version
 * and driver, then creates one instance of each element schema with itself as the parent and keeps
 * each in a typed property. Only after that does it hand the file's top-level schema list to Load,
 * so every element schema already exists when Load runs. All properties are set only in this
 * constructor.
 */
using ScrumTable.Common;
using ScrumTable.DL.Data.Schema.Serialization;

namespace ScrumTable.DL.Data.Schema.ScrumTableV1
{
    /// <summary>
    /// The program's schema (version 1) with the element schemata it knows, mapped as a schemata
    /// file tells.
    /// </summary>
    public class ScrumTableV1Schema : SchemaBase
    {
        /// <summary>
        /// A null parent marks this schema as the root of the tree.
        /// </summary>
        public ScrumTableV1Schema(SchemataRoot schemata) : base(null, "ScrumTableV1", typeof(object))
        {
            // This check runs before any member of schemata is read.
            PreCondition.AssertNotNull(schemata, "schemata");

            Name = schemata.Name;
            Version = schemata.Version;
            Driver = schemata.Driver;
            // Add gives back a schema of the type passed in, so each element schema is registered
            // with this root and stored in its property in one step.
            ProjectSchema = Add(new ProjectSchema(this));
            IterationSchema = Add(new IterationSchema(this));
            UserStorySchema = Add(new UserStorySchema(this));
            TaskSchema = Add(new TaskSchema(this));
            BugSchema = Add(new BugSchema(this));
            MemberSchema = Add(new MemberSchema(this));
            TeamSchema = Add(new TeamSchema(this));
            ReportSchema = Add(new ReportSchema(this));
            AttachmentSchema = Add(new AttachmentSchema(this));
            TypeSchema = Add(new TypeSchema(this));
            TransitionSchema = Add(new TransitionSchema(this));
            MetaSchema = Add(new MetaSchema(this));
            // The SchemaNode built here has no name of its own; it only wraps the file's top-level
            // nodes, so Load receives them in the same shape as the child list of any node.
            Load(new SchemaNode { Schemata = schemata.Schemata });
        }

        /// <summary>
        /// The name of the schemata, e.g. of the process template it maps.
        /// </summary>
        public string Name { get; private set; }

        public string Version { get; private set; }

        public string Driver { get; private set; }

        public ProjectSchema ProjectSchema { get; private set; }

        public IterationSchema IterationSchema { get; private set; }

        public UserStorySchema UserStorySchema { get; private set; }

        public TaskSchema TaskSchema { get; private set; }

        public BugSchema BugSchema { get; private set; }

        public MemberSchema MemberSchema { get; private set; }

        public TeamSchema TeamSchema { get; private set; }

        public ReportSchema ReportSchema { get; private set; }

        public AttachmentSchema AttachmentSchema { get; private set; }

        public TypeSchema TypeSchema { get; private set; }

        public TransitionSchema TransitionSchema { get; private set; }

        public MetaSchema MetaSchema { get; private set; }
    }
}
