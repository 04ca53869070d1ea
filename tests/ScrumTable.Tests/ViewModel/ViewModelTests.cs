using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common.FileSystem;
using ScrumTable.Config.ConfigManagement;
using ScrumTable.Config.ElementManagement;
using ScrumTable.Config.UserManagement;
using ScrumTable.UI.ViewModel.Controller;
using ScrumTable.UI.ViewModel.Data;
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
        private readonly LocalDriverTests _local = new LocalDriverTests();

        public void Dispose()
        {
            _local.Dispose();
        }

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
            LoginAccountManager accounts = LoginAccountManager.Load();
            accounts.AddAndSetLoginAccount();
            ScrumViewModelData data = CreateController(accounts).Container.Resolve<ScrumViewModelData>();
            var announced = new List<string>();
            data.PropertyChanged += (sender, e) => announced.Add(e.PropertyName);
            UserStory story = DomainTests.LoadProject().Iterations.Single(iteration => iteration.Name == "Sprint 1").Stories.Single();
            Assert.True(data.ContainsFilter(story));

            data.SetMemberHidden("Alice Meier", true);
            Assert.False(data.ContainsFilter(story));
            Assert.True(data.ContainsFilter(story.Tasks.First(task => task.AssignedMember == null || task.AssignedMember.Name != "Alice Meier")));
            data.SetMemberHidden("Alice Meier", false);
            Assert.True(data.ContainsFilter(story));
            Assert.Equal(new[] { "Filter", "Filter" }, announced);
        }

        [Fact]
        public void LogInFromTheStartOpensTheLastUsedScreenAndLogOutSavesTheAccountAndReturnsToTheStart()
        {
            File.Delete(DataFolderUtil.GetConfigUserPath(LoginAccountManager.FileName));
            LoginAccountManager accounts = LoginAccountManager.Load();
            accounts.AddAndSetLoginAccount();
            accounts.CurrentLoginAccount.ServerName = "localhost";
            accounts.CurrentLoginAccount.LastUsedScreen = NavigationTarget.DailyScrumStoryBoard.ToString();
            ScrumController controller = CreateController(accounts);
            int loggedIn = 0, loggedOut = 0;
            controller.LoggedIn += (sender, e) => ++loggedIn;
            controller.LoggedOut += (sender, e) => ++loggedOut;

            controller.GoTo(NavigationTarget.StartView);
            controller.Login();
            Assert.Equal(NavigationTarget.DailyScrumStoryBoard, controller.CurrentTarget);
            Assert.Equal(1, loggedIn);

            // Logged in elsewhere than on the start screen, the screen stays.
            controller.GoTo(NavigationTarget.RegisterView);
            controller.Login();
            Assert.Equal(NavigationTarget.RegisterView, controller.CurrentTarget);

            controller.LogOut();
            Assert.Equal(NavigationTarget.StartView, controller.CurrentTarget);
            Assert.Equal(1, loggedOut);
            Assert.Equal("localhost", LoginAccountManager.Load().UserList.Single().ServerName);
        }
    }
}
