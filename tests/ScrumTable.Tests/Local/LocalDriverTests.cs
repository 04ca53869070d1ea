/*
 * Shared helpers and tests for the Local XML driver. The constructor sets the working folder and
 * deletes the driver's data folder. Open records contexts in a static list that Dispose closes,
 * and DomainTests and TfsDriverTests register their contexts through it as well. Connect creates a
 * context from the driver found by its description and returns the connect error through an out
 * parameter, and ConnectAndLoad adds the import of the single project. The tests check the
 * driver's listing, the loaded sample data, a save read back by a new context, and a moniker
 * naming no file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ScrumTable.Common.Collections;
using ScrumTable.Common.FileSystem;
using ScrumTable.Common.Security;
using ScrumTable.Common.Threading;
using ScrumTable.DL.Data;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Schema.ScrumTableV1;
using Xunit;

namespace ScrumTable.Tests.Local
{
    /// <summary>
    /// Loads the Local driver as the program does: from Drivers/Local below the program's folder.
    /// Each test starts from the sample data the driver ships. The tests that change the working
    /// folder run one at a time.
    /// </summary>
    [Collection("Working folder")]
    public class LocalDriverTests : IDisposable
    {
        /// <summary>
        /// Static, so contexts opened by the static helpers and by other test classes all land in
        /// one list. Tests in the same xUnit collection do not run in parallel, so only one test
        /// fills the list at a time.
        /// </summary>
        private static readonly List<IDisposable> Opened = new List<IDisposable>();

        public LocalDriverTests()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            string dataFolder = Path.Combine(DataFolderUtil.GetDataPath(), "ScrumTable.DL.Data.Local");
            // Checked first because Directory.Delete throws when the folder is missing; the delete
            // is recursive because the folder holds the data file.
            if (Directory.Exists(dataFolder))
            {
                Directory.Delete(dataFolder, true);
            }
        }

        /// <summary>
        /// Closes what a test opened, so no connection goes on saving into the next test's data.
        /// </summary>
        public void Dispose()
        {
            Opened.ForEach(opened => opened.Dispose());
            // Clearing after disposing keeps a later Dispose from disposing the same contexts a
            // second time.
            Opened.Clear();
        }

        internal static T Open<T>(T toClose) where T : IDisposable
        {
            // Returns its argument, so the call can wrap a creation expression, as Connect and
            // DomainTests do.
            Opened.Add(toClose);
            return toClose;
        }

        internal static DataAssembly LocalDriver
        {
            // Single throws unless exactly one available driver has this description.
            get { return DataConnectionFactory.AvailableDataAssemblies.Single(driver => driver.Description == "ScrumTable - Local XML data storage assembly."); }
        }

        internal static IDataContext Connect(string moniker, out Exception error)
        {
            IDataContext context = Open(DataConnectionFactory.Create(LocalDriver));
            // A lambda cannot assign an out parameter, so the callback writes this local, and it
            // is copied to error after Connect.
            Exception connectError = null;
            context.Connection.Connect(new ConnectionInformationManager(new ConnectionInformation("Alice Meier", "")),
                result => connectError = ((DataResult)result).Error, moniker);
            error = connectError;
            return context;
        }

        internal static IDataContext ConnectAndLoad()
        {
            Exception error;
            IDataContext context = Connect("localhost", out error);
            Assert.Null(error);
            // The sample data holds one project, and its id becomes the one-element chain that
            // ImportData loads below.
            IDataObject project = Storage(context, context.Schema.ProjectSchema).GetAll(ValueChain<string>.Empty).Single();
            context.ImportData(new ValueChain<string>(project.Id), null);
            return context;
        }

        internal static IDataAccessObject Storage(IDataContext context, string schemaName)
        {
            return context.Storage[schemaName];
        }

        private static IDictionary<string, IDataObject> ByName(IDataContext context, string schemaName)
        {
            // Flattens every parent group into one dictionary keyed by Name. ToDictionary throws
            // on a duplicate name, so names within a schema must be unique in the data used.
            return Storage(context, schemaName).GetAll().SelectMany(level => level.Value).ToDictionary(item => (string)item["Name"]);
        }

        [Fact]
        public void TheLocalDriverIsListedWithItsDescriptionLinkFormatAndSelectors()
        {
            DataAssembly driver = LocalDriver;

            Assert.Equal(DataSourceLinkFormat.FilePath, driver.AssemblyRequiredLinkFormat);
            Assert.False(driver.AssemblyRequiresStrongAuthentication);
            Assert.Equal("ScrumTable", driver.DataSchemaSelector.Selected.SourceData.Name);
            // The default driver configuration must contain SaveEnabled, and it must be true.
            Assert.Contains(driver.DriverConfigSelector.Default.SourceData.Properties, property => property.Key == "SaveEnabled" && (bool)property.Value.Value);
            Assert.NotNull(driver.AssemblyBitmap);
            // This context is created only to read a display name from its schema; it is neither
            // connected nor registered with Open.
            Assert.Equal("Remaining Work", DataConnectionFactory.Create(driver).Schema.TaskSchema.RemainingWork.SchemaDisplayName);
        }

        [Fact]
        public void LoadingLocalhostGivesTheSampleProject()
        {
            IDataContext context = ConnectAndLoad();
            ScrumTableV1Schema schema = context.Schema;

            Assert.True(context.Connection.IsConnected);
            Assert.Equal("Sample Project", Storage(context, schema.ProjectSchema).GetAll(ValueChain<string>.Empty).Single()["Name"]);
            Assert.Equal(new[] { "Sprint 1", "Sprint 2" }, ByName(context, schema.IterationSchema).Keys.OrderBy(name => name));
            Assert.Equal(new[] { "Team Blue" }, ByName(context, schema.TeamSchema).Keys);
            Assert.Equal(3, ByName(context, schema.MemberSchema).Count);
            Assert.Equal(3, ByName(context, schema.UserStorySchema).Count);
            Assert.Equal("Burndown", ByName(context, schema.ReportSchema).Keys.Single());

            IDictionary<string, IDataObject> tasks = ByName(context, schema.TaskSchema);
            Assert.Equal(4, tasks.Count);
            // Distinct and then sorted, so the check covers which states occur and not how many
            // tasks hold each one.
            Assert.Equal(new[] { "Active", "Closed", "InProgress" }, tasks.Values.Select(task => (string)task["State"]).Distinct().OrderBy(state => state));
            Assert.Equal(3.0, tasks["Check the PIN"]["RemainingWork"]);
            // GetData<int> reads Priority as an int, where the indexer returns an object.
            Assert.Equal(2, tasks["Check the PIN"].GetData<int>("Priority"));

            IDataObject bug = ByName(context, schema.BugSchema).Values.Single();
            Assert.Equal("High", bug["Severity"]);
            IDataObject carol = ByName(context, schema.MemberSchema)["Carol Frei"];
            // Member ids are slash-separated chains. Splitting the id and taking Top compares its
            // last part with the last part of the bug's MemberId chain.
            Assert.Equal(new ValueChain<string>(carol.Id.Split('/')).Top, ((ValueChain<string>)bug["MemberId"]).Top);
            KeyValuePair<ValueChain<string>, ICollection<IDataObject>> attachments = Storage(context, schema.AttachmentSchema).GetAll().Single();
            // Attachments are grouped under their bug, so the group's key ends in the bug's id.
            Assert.Equal(bug.Id, attachments.Key.Top);
            Assert.Equal("Screenshot", attachments.Value.Single()["Name"]);
        }

        [Fact]
        public void ChangesAreSavedToTheFileAndReadBackByANewContext()
        {
            IDataContext context = ConnectAndLoad();
            ScrumTableV1Schema schema = context.Schema;
            IDataObject task = ByName(context, schema.TaskSchema)["Check the PIN"];
            task["State"] = "Closed";
            task["RemainingWork"] = 0.5;
            // Finds the group that holds the changed task, so the new task is inserted under the
            // same parent chain.
            KeyValuePair<ValueChain<string>, ICollection<IDataObject>> storyTasks = Storage(context, schema.TaskSchema).GetAll().First(level => level.Value.Any(item => item.Id == task.Id));
            IDataObject newTask = Storage(context, schema.TaskSchema).Insert(storyTasks.Key);
            newTask["Name"] = "Write the help text";

            ICancellableDataResult saved = null;
            context.ExportData(result => saved = (ICancellableDataResult)result);
            Assert.True(saved.DataAccepted);

            IDataContext reloaded = ConnectAndLoad();
            IDictionary<string, IDataObject> tasks = ByName(reloaded, schema.TaskSchema);
            Assert.Equal("Closed", tasks["Check the PIN"]["State"]);
            Assert.Equal(0.5, tasks["Check the PIN"]["RemainingWork"]);
            // The new task was never given a state and comes back as Active.
            Assert.Equal("Active", tasks["Write the help text"]["State"]);
            Assert.Equal(5, tasks.Count);
            // Confirms that the new task joined an existing group, which now holds four tasks,
            // instead of forming a group of its own.
            Assert.Contains(Storage(reloaded, schema.TaskSchema).GetAll(), level => level.Value.Count == 4);
        }

        [Fact]
        public void AMonikerNamingNoFileFailsWithTheDriversMessage()
        {
            Exception error;
            IDataContext context = Connect("nowhere.xml", out error);

            // The failure arrives through the connect callback as an InvalidOperationException;
            // Connect itself still returns a context.
            Assert.IsType<InvalidOperationException>(error);
            Assert.StartsWith("The moniker nowhere.xml is not valid for the file driver", error.Message);
            Assert.False(context.Connection.IsConnected);
        }
    }
}
