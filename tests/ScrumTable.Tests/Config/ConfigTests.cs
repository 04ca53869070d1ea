/*
 * Tests the configuration managers as the program loads them from disk: general settings, screen
 * settings, element configs with their target configs, and login accounts. Each test starts from
 * the shipped defaults, because the constructor first deletes the user's copies of the three
 * config files. The Working folder collection keeps xUnit from running these tests in parallel
 * with the other tests in that collection.
 */
using System;
using System.IO;
using System.Linq;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common.FileSystem;
using ScrumTable.Config.ConfigManagement;
using ScrumTable.Config.ElementManagement;
using ScrumTable.Config.UserManagement;
using ScrumTable.Tests.Domain;
using ScrumTable.Tests.Local;
using Xunit;

namespace ScrumTable.Tests.Config
{
    /// <summary>
    /// The settings files as the program reads them: the defaults beside the program, and the
    /// user's copies, which each test starts without.
    /// </summary>
    [Collection("Working folder")]
    public class ConfigTests : IDisposable
    {
        /// <summary>
        /// It is created with each test instance and disposed after it in Dispose, so the setup and
        /// cleanup of LocalDriverTests also run around each test here.
        /// </summary>
        private readonly LocalDriverTests _opened = new LocalDriverTests();

        public void Dispose()
        {
            _opened.Dispose();
        }

        public ConfigTests()
        {
            // File.Delete does not throw when the file is missing, so this works whether or not an
            // earlier test left a copy.
            foreach (string file in new[] { "ScrumTableConfig.xml", "ElementConfig.xml", LoginAccountManager.FileName })
            {
                File.Delete(DataFolderUtil.GetConfigUserPath(file));
            }
        }

        [Fact]
        public void TheShippedDefaultsLoad()
        {
            ConfigManager config = ConfigManagerFactory.CreateConfigManager();

            Assert.Equal("en-US", config.CultureInfo);
            Assert.Equal(300, config.Config.ControlSize.X);
            Assert.True(config.Config.RankingMust.IsInRange(50));
            Assert.False(config.Config.RankingMust.IsInRange(null));
            // A fresh element manager from the factory holds no configs, while the static default
            // manager holds exactly one, with schema name ScrumTable.
            Assert.Empty(ElementManagerFactory.CreateConfigManager().ConfigList);
            Assert.Equal("ScrumTable", ElementManager.DefaultElementManager.ConfigList.Single().SchemaName);
        }

        [Fact]
        public void AChangedScreenSettingIsAnnouncedAndWrittenToTheUsersCopy()
        {
            ConfigManager config = ConfigManagerFactory.CreateConfigManager();
            int changes = 0;
            config.ChangedScreenSettings += (sender, e) => ++changes;

            // Adding the setting raises ChangedScreenSettings once; Save then writes the user's
            // copy, which a newly created manager reads back.
            config.AddScreenSettings("DISPLAY2", typeof(Uri), "board");
            config.Save();

            Assert.Equal(1, changes);
            Assert.True(File.Exists(DataFolderUtil.GetConfigUserPath("ScrumTableConfig.xml")));
            ScreenSetting setting = ConfigManagerFactory.CreateConfigManager().GetScreenSettings("DISPLAY2");
            Assert.Equal(typeof(Uri), setting.StartControlAsType);
            Assert.Equal("board", setting.Args);
            // A plain screen setting does not count as a multi-screen setting, so that lookup
            // gives null.
            Assert.Null(ConfigManagerFactory.CreateConfigManager().GetMultiScreenSettings("DISPLAY2"));
        }

        [Fact]
        public void ALoginAccountIsSavedWithItsPasswordEncryptedAndReadBack()
        {
            LoginAccountManager accounts = LoginAccountManager.Load();
            accounts.AddAndSetLoginAccount();
            LoginAccount account = accounts.CurrentLoginAccount;
            account.ServerName = "localhost";
            account.SetLogin("alice", "s3cret-pw");
            account.Pin = "1234";
            accounts.SaveLogin();

            // The password must not appear as plain text in the saved file.
            Assert.DoesNotContain("s3cret-pw", File.ReadAllText(DataFolderUtil.GetConfigUserPath(LoginAccountManager.FileName)));
            LoginAccountManager reloaded = LoginAccountManager.Load();
            LoginAccount found = reloaded.UserList.Single(user => user.ServerLoginName == "alice");
            Assert.True(reloaded.ContainsLoginAccount(found.IdentityTagValue));
            Assert.True(found.CanLogin);
            // Decrypt takes the PIN set above; afterward, DeCryptedLogins holds pairs whose Right
            // side is the password.
            found.Decrypt("1234");
            Assert.Equal("s3cret-pw", found.DeCryptedLogins.Single().Right);
        }

        [Fact]
        public void ATargetConfigIsFoundByItsNameAndAnUnknownNameIsNotSupported()
        {
            Project project = DomainTests.LoadProject();
            ElementManager elements = ElementManagerFactory.CreateConfigManager();
            elements.SetCurrentConfig(project);

            TargetConfig taskBoard = elements.GetTargetConfig("DailyScrumTaskBoard");
            Assert.True(taskBoard.IsTask && taskBoard.IsBug && !taskBoard.IsStory);
            // A second lookup by the same name returns the same instance.
            Assert.Same(taskBoard, elements.GetTargetConfig("DailyScrumTaskBoard"));
            Assert.Equal(new[] { "Active", "InProgress", "Resolved", "Closed" }, elements.GetStates(taskBoard).Select(state => state.Name));
            Assert.Throws<NotSupportedException>(() => elements.GetTargetConfig("NoSuchBoard"));

            ScrumState closed = project.Types.TaskType.StateMappings["Closed"];
            Assert.True(elements.IsClosedState(closed));
            // Closed maps to the StateClosed image name and Active to StateActive.
            Assert.Equal("StateClosed", elements.GetImgRessourceString(closed));
            Assert.Equal("StateActive", elements.GetImgRessourceString(project.Types.TaskType.StateMappings["Active"]));
        }
    }
}
