/*
 * Drives the domain layer end to end on the Local driver's sample data. LoadProject builds a
 * domain context over a Local data connection, connects it through a SyncDataDispatcher and loads
 * the single project it finds. The tests then read the loaded tree, move a task and save through
 * SaveData, and check that the workflow refuses a forbidden move. They also undo and redo an edit,
 * and turn the data file into a folder so that the save ends in a sync error. The _local field
 * resets the Local data folder before each test, and its Dispose closes the contexts that
 * LoadProject registered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common.FileSystem;
using ScrumTable.Common.Security;
using ScrumTable.Common.Threading;
using ScrumTable.DL.Data;
using ScrumTable.DL.Data.Common;
using ScrumTable.Tests.Local;
using Xunit;

namespace ScrumTable.Tests.Domain
{
    /// <summary>
    /// The domain model on the Local driver's sample data, connected as the program connects it.
    /// </summary>
    [Collection("Working folder")]
    public class DomainTests : IDisposable
    {
        /// <summary>
        /// Constructing LocalDriverTests deletes the Local data folder, so each test here begins
        /// without the changes an earlier test saved.
        /// </summary>
        private readonly LocalDriverTests _local = new LocalDriverTests();

        public void Dispose()
        {
            // Disposes every context registered through LocalDriverTests.Open, including the ones
            // LoadProject opened, so none of them keeps writing into the next test's data.
            _local.Dispose();
        }

        internal static Project LoadProject()
        {
            IDomainContext context = LocalDriverTests.Open(DomainContextFactory.Create(DataConnectionFactory.Create(LocalDriverTests.LocalDriver)));
            // Starts out non-null, so the assertion below also fails when the connect callback
            // never runs; a successful callback overwrites it with null.
            Exception error = new Exception("no callback");
            context.Connect(new SyncDataDispatcher(), new ConnectionInformationManager(new ConnectionInformation("Alice Meier", "")),
                result => error = ((DataResult)result).Error, "localhost");
            Assert.Null(error);
            Project project = context.Projects.Single();
            // The iterations, stories and tasks that the tests read are only available after this
            // call.
            project.LoadData(null);
            return project;
        }

        private static Task FindTask(Project project, string name)
        {
            // Searches every story of every iteration. Single throws when the name matches no task
            // or more than one, so task names must stay unique in the sample data.
            return project.Iterations.SelectMany(iteration => iteration.Stories).SelectMany(story => story.Tasks).Single(task => task.Name == name);
        }

        private static ICancellableDataResult Save(Project project)
        {
            // Stays null if SaveData has not called back by the time it returns, and the callers
            // would then fail when they read DataAccepted.
            ICancellableDataResult saved = null;
            project.SaveData(result => saved = (ICancellableDataResult)result);
            return saved;
        }

        [Fact]
        public void AProjectLoadsWithItsIterationsStoriesTasksBugsAndMembers()
        {
            Project project = LoadProject();

            Assert.Equal("Sample Project", project.Name);
            // Sorted before comparing, so the order in which the driver returns iterations does
            // not matter.
            Assert.Equal(new[] { "Sprint 1", "Sprint 2" }, project.Iterations.Select(iteration => iteration.Name).OrderBy(name => name));
            Iteration sprint1 = project.Iterations.Single(iteration => iteration.Name == "Sprint 1");
            Assert.Equal(new DateTime(2026, 11, 2), sprint1.StartTime);
            UserStory story = sprint1.Stories.Single();
            Assert.Equal(5.0, story.StoryPoints);
            Assert.Equal("Alice Meier", story.AssignedMember.Name);
            Assert.Equal(new[] { "Active", "Closed", "InProgress" }, story.Tasks.Select(task => task.State.Name).OrderBy(state => state));
            Assert.Equal("High", story.Bugs.Single().Severity);
            Assert.Equal("Print the sprint report", project.Stories.Single().Name);
            Assert.Equal(3, project.Members.Count);
            Assert.Equal("Team Blue", project.Members.First().AssignedTeams.Single().Name);
            // Not sorted, unlike the task states above: the state mappings must come back in their
            // defined order.
            Assert.Equal(new[] { "Active", "InProgress", "Closed" }, project.Types.TaskType.StateMappings.Select(state => state.Name));
        }

        [Fact]
        public void ATaskMovedToAnAllowedStateIsSavedAndReloaded()
        {
            Project project = LoadProject();
            Task task = FindTask(project, "Lock the account after three tries");

            // The task starts Active, as the next test confirms, and moving it to InProgress is a
            // move the workflow permits.
            task.State = project.Types.TaskType.StateMappings["InProgress"];
            Assert.True(Save(project).DataAccepted);

            // A second LoadProject opens a fresh context that reads the saved file, so this checks
            // what was written and not the in-memory object.
            Assert.Equal("InProgress", FindTask(LoadProject(), "Lock the account after three tries").State.Name);
        }

        [Fact]
        public void AMoveTheWorkflowDoesNotAllowThrowsAndChangesNothing()
        {
            Project project = LoadProject();
            Task task = FindTask(project, "Lock the account after three tries");
            ScrumState closed = project.Types.TaskType.StateMappings["Closed"];

            // CanChangeState already reports the move as refused before the setter is tried.
            Assert.False(task.CanChangeState(closed));
            Assert.Throws<TransitionNotAllowedException>(() => task.State = closed);
            Assert.Equal("Active", task.State.Name);
            // A refused change must leave no undo entry behind.
            Assert.False(project.Context.UndoManager.CanUndo);
        }

        [Fact]
        public void AnEditIsUndoneAndRedone()
        {
            Project project = LoadProject();
            Task task = FindTask(project, "Lock the account after three tries");
            var changes = new List<string>();
            task.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

            // RemainingWork starts at 2.0, as the check after the undo shows. It goes to 0.5, is
            // undone to 2.0 and redone to 0.5, and each step raises one PropertyChanged, which
            // gives the three entries checked below.
            task.RemainingWork = 0.5;
            project.Context.UndoManager.Undo();
            Assert.Equal(2.0, task.RemainingWork);
            Assert.True(project.Context.UndoManager.CanRedo);
            project.Context.UndoManager.Redo();

            Assert.Equal(0.5, task.RemainingWork);
            Assert.Equal(new[] { "RemainingWork", "RemainingWork", "RemainingWork" }, changes);
        }

        [Fact]
        public void AChangeTheDataSourceRefusesComesBackAsASyncError()
        {
            Project project = LoadProject();
            Task task = FindTask(project, "Check the PIN");
            var errors = new List<DomainSyncErrorArgs>();
            project.Context.SyncError += (sender, e) => errors.Add(e);
            // A folder with the data file's name takes the file's place, so the driver cannot
            // write the file when it saves.
            string dataFile = Path.Combine(DataFolderUtil.GetDataPath(), "ScrumTable.DL.Data.Local", "LocalData.xml");
            File.Delete(dataFile);
            Directory.CreateDirectory(dataFile);

            // Only this task is changed, so it must be the single item the SyncError event
            // reports.
            task.RemainingWork = 1;
            ICancellableDataResult saved = Save(project);

            Assert.False(saved.DataAccepted);
            Assert.Same(task, errors.Single().ErrorItem);
            Assert.NotNull(errors.Single().ErrorInfo.Single().Error);
        }
    }
}
