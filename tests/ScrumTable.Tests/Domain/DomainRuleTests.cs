using System;
using System.Linq;
using ScrumTable.BL.DM.DataManagement;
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
            Assert.Equal(2, sprint.Stories.Count);
            Assert.Same(sprint, story.Parent);
            Assert.Equal("Active", story.State.Name);
            Assert.Throws<NotSupportedException>(() => project.Members.AddNew());
            Assert.False(story.CanChangeState(null));
        }
    }
}
