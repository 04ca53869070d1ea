/*
 * Tests domain model rules on the project that DomainTests.LoadProject gives: undo of captured
 * changes, adding stories, suggested field values and changing the logged-in user. xUnit creates a
 * new class instance for each test, so the _opened DomainTests instance is built before each test
 * and disposed after it.
 */
using System;
using System.Linq;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common.Security;
using ScrumTable.Common.Threading;
using ScrumTable.DL.Data;
using ScrumTable.DL.Data.Common;
using ScrumTable.Tests.Local;
using Xunit;

namespace ScrumTable.Tests.Domain
{
    [Collection("Working folder")]
    public class DomainRuleTests : IDisposable
    {
        private readonly DomainTests _opened = new DomainTests();

        public void Dispose()
        {
            _opened.Dispose();
        }

        [Fact]
        public void ACapturedActionIsUndoneAsAWhole()
        {
            Project project = DomainTests.LoadProject();
            Task task = project.Iterations.SelectMany(iteration => iteration.Stories).SelectMany(story => story.Tasks).First(item => item.Name == "Check the PIN");

            // Both changes made inside the capture scope form one undo entry, so a single Undo
            // restores RemainingWork 3 and Priority 2 together.
            using (project.Context.UndoManager.CaptureUndoRedoAction("Replan"))
            {
                task.RemainingWork = 1;
                task.Priority = 4;
            }
            Assert.Single(project.Context.UndoManager.UndoStack);
            project.Context.UndoManager.Undo();

            Assert.Equal(3.0, task.RemainingWork);
            Assert.Equal(2, task.Priority);
            Assert.False(project.Context.UndoManager.CanUndo);
            // An undo limit of 1024 is out of range and throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => project.Context.UndoManager.Limit = 1024);
        }

        [Fact]
        public void NewStoriesJoinTheirCollectionAndReadOnlyCollectionsRefuseNewItems()
        {
            Project project = DomainTests.LoadProject();
            Iteration sprint = project.Iterations.Single(iteration => iteration.Name == "Sprint 2");
            DomainCollectionChangedAction? change = null;
            sprint.Stories.CollectionChanged += (sender, e) => change = e.Action;

            UserStory story = sprint.Stories.AddNew();

            Assert.Equal(DomainCollectionChangedAction.Add, change);
            // Sprint 2 held one story, so AddNew makes the count 2; the new story starts in
            // Active, with the sprint as its parent.
            Assert.Equal(2, sprint.Stories.Count);
            Assert.Same(sprint, story.Parent);
            Assert.Equal("Active", story.State.Name);
            // The members collection refuses AddNew.
            Assert.Throws<NotSupportedException>(() => project.Members.AddNew());
            Assert.False(story.CanChangeState(null));
        }
    
        [Fact]
        public void TheValuesADriverGivesAFieldAreOfferedToPickFrom()
        {
            ScrumItemType taskType = DomainTests.LoadProject().Types.TaskType;

            // State offers the values the driver gives for it, in this order, while Name offers
            // none.
            Assert.Equal(new[] { "Active", "InProgress", "Closed" }, taskType.FieldMeta.TryGetByName("State").SuggestedValues.Cast<object>().Select(value => value.ToString()));
            Assert.Empty(taskType.FieldMeta.TryGetByName("Name").SuggestedValues);
        }

        [Fact]
        public void AChangeOfUserSavesTheChangesFirstAndTakesOnlyAMemberWhoCanLogIn()
        {
            // The connect callback fails the test if connecting reports an error.
            IDomainContext context = LocalDriverTests.Open(DomainContextFactory.Create(DataConnectionFactory.Create(LocalDriverTests.LocalDriver)));
            context.Connect(new SyncDataDispatcher(), new ConnectionInformationManager(new ConnectionInformation("Alice Meier", ""), new ConnectionInformation("Bob Keller", "")),
                result => Assert.Null(((DataResult)result).Error), "localhost");
            Project project = context.Projects.Single();
            project.LoadData(null);
            project.Iterations.SelectMany(iteration => iteration.Stories).SelectMany(story => story.Tasks).First(item => item.Name == "Check the PIN").RemainingWork = 1;
            ICancellableDataResult saved = null;

            // The callback gets a cancellable result, and DataAccepted being true shows that the
            // pending RemainingWork change was saved before the switch.
            context.ChangeUser(project.Members.Single(member => member.Name == "Bob Keller"), result => saved = (ICancellableDataResult)result);

            Assert.True(saved.DataAccepted);
            Assert.Throws<InvalidOperationException>(() => context.ChangeUser(project.Members.Single(member => member.Name == "Carol Frei")));
            // A freshly loaded project shows the saved RemainingWork of 1.
            Assert.Equal(1.0, DomainTests.LoadProject().Iterations.SelectMany(iteration => iteration.Stories).SelectMany(story => story.Tasks).First(item => item.Name == "Check the PIN").RemainingWork);
        }
    }
}
