/*
 * Tests of the view model layer. A Unity container is filled as the program's start fills it, and
 * the controller and the shared screen data are resolved from it. The tests cover hiding a member
 * in the filter, assigning a member through a task view model with undo, re-ranking a story into
 * another priority column, and disposing a project view model. The last test logs in and out
 * through the controller and checks where navigation lands. Each test runs with its own local
 * driver fixture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common.Collections;
using ScrumTable.Common.FileSystem;
using ScrumTable.Config.ConfigManagement;
using ScrumTable.Config.ElementManagement;
using ScrumTable.Config.UserManagement;
using ScrumTable.UI.ViewModel;
using ScrumTable.UI.ViewModel.Controller;
using ScrumTable.UI.ViewModel.Data;
using ScrumTable.UI.ViewModel.View;
using ScrumTable.Tests.Domain;
using ScrumTable.Tests.Local;
using Unity;
using Xunit;

namespace ScrumTable.Tests.ViewModel
{
    /// <summary>
    /// The navigation controller and the shared screen data in a container set up as the program's
    /// start sets it up.
    /// </summary>
    [Collection("Working folder")]
    public class ViewModelTests : IDisposable
    {
        /// <summary>
        /// A new fixture is built for each test and released in Dispose.
        /// </summary>
        private readonly LocalDriverTests _local = new LocalDriverTests();

        public void Dispose()
        {
            _local.Dispose();
        }

        /// <summary>
        /// The shared data and the controller are registered as singletons, so the data resolved
        /// later from the controller's Container is the same instance the controller uses.
        /// </summary>
        private static ScrumController CreateController(LoginAccountManager accounts)
        {
            var container = new UnityContainer();
            container.RegisterInstance(ConfigManagerFactory.CreateConfigManager());
            container.RegisterInstance(ElementManagerFactory.CreateConfigManager());
            container.RegisterInstance(accounts);
            container.RegisterSingleton<ScrumViewModelData>();
            container.RegisterSingleton<ScrumController>();
            return container.Resolve<ScrumController>();
        }

        [Fact]
        public void AMemberHiddenInTheFilterHidesItsItemsAndTheScreensAreTold()
        {
            // A current login account is added before the container is set up.
            LoginAccountManager accounts = LoginAccountManager.Load();
            accounts.AddAndSetLoginAccount();
            ScrumViewModelData data = CreateController(accounts).Container.Resolve<ScrumViewModelData>();
            var announced = new List<string>();
            data.PropertyChanged += (sender, e) => announced.Add(e.PropertyName);
            // Single requires Sprint 1 to hold exactly one story.
            UserStory story = DomainTests.LoadProject().Iterations.Single(iteration => iteration.Name == "Sprint 1").Stories.Single();
            Assert.True(data.ContainsFilter(story));

            // Hiding Alice hides the whole story, yet a task of that story that is not assigned to
            // her stays in the filter.
            data.SetMemberHidden("Alice Meier", true);
            Assert.False(data.ContainsFilter(story));
            Assert.True(data.ContainsFilter(story.Tasks.First(task => task.AssignedMember == null || task.AssignedMember.Name != "Alice Meier")));
            data.SetMemberHidden("Alice Meier", false);
            Assert.True(data.ContainsFilter(story));
            // Each of the two filter changes raises exactly one Filter notification, and nothing
            // else is raised.
            Assert.Equal(new[] { "Filter", "Filter" }, announced);
        }

        [Fact]
        public void AMemberNameTheDriverOffersForTheAssignedMemberAssignsThatMemberUndoably()
        {
            Task task = DomainTests.LoadProject().Iterations.SelectMany(iteration => iteration.Stories).SelectMany(story => story.Tasks).First(item => item.AssignedMember != null);
            Member before = task.AssignedMember;
            // The test takes a suggested name other than the current member's, so the assignment
            // can be seen to change.
            string offered = task.ItemType.FieldMeta.TryGetByName("MemberId").SuggestedValues.Cast<string>().First(name => name != before.Name);

            var back = new TaskViewModel(task);
            var announced = new List<string>();
            back.PropertyChanged += (sender, e) => announced.Add(e.PropertyName);

            // As the back's pick list writes the chosen value.
            back["MemberId"] = offered;

            // Writing the name assigns the member object with that name. The view model raises
            // "Item[]", the name WPF uses for a change to an indexer, and the task's field then
            // reads back as the name.
            Assert.Equal(offered, task.AssignedMember.Name);
            Assert.Contains("Item[]", announced);
            Assert.Equal(offered, task["MemberId"]);
            // A single Undo brings back the member assigned before.
            task.Context.UndoManager.Undo();
            Assert.Equal(before.Name, task.AssignedMember.Name);
        }

        [Fact]
        public void AStoryMovedToAnotherPriorityColumnHasTheColumnsReadAgain()
        {
            LoginAccountManager accounts = LoginAccountManager.Load();
            accounts.AddAndSetLoginAccount();
            ScrumViewModelData data = CreateController(accounts).Container.Resolve<ScrumViewModelData>();
            Project project = DomainTests.LoadProject();
            // The connection a log in opens, which needs the program's window to be made.
            typeof(ScrumViewModelData).GetProperty("DataContext").SetValue(data, project.Context);
            data.CurrentProject = project;
            // The planning view model is resolved after the project is set, so it reads this
            // project's stories.
            var planning = data.Container.Resolve<ProjectPlanningUserStoriesViewModel>();
            // The story starts in the Must column, so moving it to Should is a real change of
            // column.
            UserStory story = project.Iterations.SelectMany(iteration => iteration.Stories).First(item => planning.RangeMust.IsInRange(item.Ranking));
            var announced = new List<string>();
            planning.PropertyChanged += (sender, e) => announced.Add(e.PropertyName);

            Range should = planning.RangeShould;
            // GetNewStackStackInRange picks a ranking inside the Should range, and the range's
            // bounds are passed with it.
            planning.SetStackRank(new UserStoryViewModel(story), planning.GetNewStackStackInRange(should), should.Min, should.Max);

            // All four column lists are announced in this order, not only the two columns the
            // story left and entered.
            Assert.Equal(new[] { "UserStoriesMust", "UserStoriesShould", "UserStoriesCould", "UserStoriesNone" }, announced);
            Assert.True(should.IsInRange(story.Ranking));

            // A story without a ranking goes to the end of the column it is dropped on, and the
            // stories there keep their places.
            Range must = planning.RangeMust;
            UserStory ranked = project.Iterations.SelectMany(iteration => iteration.Stories).First(item => must.IsInRange(item.Ranking));
            double? before = ranked.Ranking;
            story.Ranking = null;
            planning.SetStackRank(new UserStoryViewModel(story), planning.GetNewStackStackInRange(must), must.Min, must.Max);
            // The other story's ranking is the same as before the drop.
            Assert.Equal(before, ranked.Ranking);
            Assert.True(must.IsInRange(story.Ranking));
        }

        [Fact]
        public void AReleasedProjectViewModelLeavesTheSharedProjectAlive()
        {
            Project project = DomainTests.LoadProject();
            // A null is passed as the second argument, and disposing the view model leaves the
            // project readable afterwards.
            new ProjectViewModel(project, null).Dispose();
            Assert.Equal("Sample Project", project.Name);
        }

        [Fact]
        public void LogInFromTheStartOpensTheLastUsedScreenAndLogOutSavesTheAccountAndReturnsToTheStart()
        {
            // Deleting the saved accounts file makes Load start empty, so UserList.Single below
            // can find just the one account saved here.
            File.Delete(DataFolderUtil.GetConfigUserPath(LoginAccountManager.FileName));
            LoginAccountManager accounts = LoginAccountManager.Load();
            accounts.AddAndSetLoginAccount();
            accounts.CurrentLoginAccount.ServerName = "localhost";
            // The last used screen is stored as the name of the navigation target.
            accounts.CurrentLoginAccount.LastUsedScreen = NavigationTarget.DailyScrumStoryBoard.ToString();
            ScrumController controller = CreateController(accounts);
            int loggedIn = 0, loggedOut = 0;
            controller.LoggedIn += (sender, e) => ++loggedIn;
            controller.LoggedOut += (sender, e) => ++loggedOut;

            controller.GoTo(NavigationTarget.StartView);
            // A log in from the start screen goes to the last used screen and raises LoggedIn
            // once.
            controller.Login();
            Assert.Equal(NavigationTarget.DailyScrumStoryBoard, controller.CurrentTarget);
            Assert.Equal(1, loggedIn);

            // Logged in elsewhere than on the start screen, the screen stays.
            controller.GoTo(NavigationTarget.RegisterView);
            controller.Login();
            Assert.Equal(NavigationTarget.RegisterView, controller.CurrentTarget);

            // Logging out goes back to the start screen, raises LoggedOut once and saves the
            // accounts, so a fresh Load reads the server name.
            controller.LogOut();
            Assert.Equal(NavigationTarget.StartView, controller.CurrentTarget);
            Assert.Equal(1, loggedOut);
            Assert.Equal("localhost", LoginAccountManager.Load().UserList.Single().ServerName);
        }
    }
}
