/*
 * Checks the Excel driver through the same DataConnectionFactory path the program uses.
 * ConnectAndLoad picks the driver by its description, connects with a file-name moniker and
 * imports the workbook's single project. The constructor deletes the workbook first, so no run
 * sees what an earlier run saved. The test inserts a story with a child task, exports them, and
 * reads them back through a second context, checking their values, the default state and the Task
 * type's state list.
 */
using System;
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

namespace ScrumTable.Tests.Excel
{
    /// <summary>
    /// The Excel driver as the program loads it, on a workbook it creates from its template.
    /// </summary>
    [Collection("Working folder")]
    public class ExcelDriverTests
    {
        private readonly string _workbook = Path.Combine(DataFolderUtil.GetDataPath(), "ScrumTable.DL.Data.Excel", "Sprint.xlsx");

        public ExcelDriverTests()
        {
            // Sets the working directory to the test output folder so that relative paths resolve
            // against it.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            File.Delete(_workbook);
        }

        private static IDataContext ConnectAndLoad(string moniker)
        {
            DataAssembly driver = DataConnectionFactory.AvailableDataAssemblies.Single(assembly => assembly.Description == "Excel workbook");
            Assert.Equal(DataSourceLinkFormat.FilePath, driver.AssemblyRequiredLinkFormat);
            IDataContext context = DataConnectionFactory.Create(driver);
            // Non-null until the callback runs, so a missing callback also fails the assertion.
            Exception error = new Exception("no callback");
            context.Connection.Connect(new ConnectionInformationManager(new ConnectionInformation("Alice", "")), result => error = ((DataResult)result).Error, moniker);
            Assert.Null(error);
            IDataObject project = context.Storage[context.Schema.ProjectSchema].GetAll(ValueChain<string>.Empty).Single();
            // Imports the data below the project's one-element id chain; the reads below depend on
            // this import.
            context.ImportData(new ValueChain<string>(project.Id), null);
            return context;
        }

        [Fact]
        public void AStoryAndItsTaskAreSavedToTheWorkbookAndReadBackWithTheStatesOfTheSettingsSheet()
        {
            IDataContext context = ConnectAndLoad("Sprint.xlsx");
            ScrumTableV1Schema schema = context.Schema;
            IDataObject project = context.Storage[schema.ProjectSchema].GetAll(ValueChain<string>.Empty).Single();
            Assert.Equal("Sprint", project["Name"]);

            // The story is inserted under the project chain, and its task under the chain of
            // project then story, which is how the reload finds the task by its parent.
            IDataObject story = context.Storage[schema.UserStorySchema].Insert(new ValueChain<string>(project.Id));
            story["Name"] = "Import the backlog";
            story["StoryPoints"] = 3.0;
            // The story gets Active without being set, which is the first state of the list
            // checked at the end.
            Assert.Equal("Active", story["State"]);
            IDataObject task = context.Storage[schema.TaskSchema].Insert(new ValueChain<string>(project.Id, story.Id));
            task["Name"] = "Read the sheet";
            task["RemainingWork"] = 4.0;
            ICancellableDataResult saved = null;
            context.ExportData(result => saved = (ICancellableDataResult)result);
            Assert.True(saved.DataAccepted);

            IDataContext reloaded = ConnectAndLoad("Sprint.xlsx");
            // Flattens the parent groups; Single requires that exactly one story exists after the
            // reload.
            IDataObject readStory = reloaded.Storage[schema.UserStorySchema].GetAll().SelectMany(level => level.Value).Single();
            Assert.Equal("Import the backlog", readStory["Name"]);
            Assert.Equal(3.0, readStory["StoryPoints"]);
            // GetAll groups items by their parent chain, and Key.Top is the story's id for the
            // group that holds its tasks.
            IDataObject readTask = reloaded.Storage[schema.TaskSchema].GetAll().Single(level => level.Key.Top == readStory.Id).Value.Single();
            Assert.Equal("Read the sheet", readTask["Name"]);
            Assert.Equal(4.0, readTask["RemainingWork"]);
            Assert.Equal("Active", readTask["State"]);
            IDataObject taskType = reloaded.Storage[schema.TypeSchema].GetAll(new ValueChain<string>(project.Id)).Single(type => (string)type["Name"] == "Task");
            // The States value is an untyped collection, so its items are cast to object before
            // comparing them in order.
            Assert.Equal(new object[] { "Active", "InProgress", "Closed" }, ((System.Collections.IEnumerable)taskType["States"]).Cast<object>());
        }
    }
}
