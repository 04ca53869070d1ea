/*
 * Builds the settings panel when the ConfigManager is injected. Each check box is bound two-way to
 * a boolean path on that manager, so ticking a box changes the value at once, and Save asks the
 * manager to write the values. Setting ConfigManager again builds a new panel bound to the new
 * manager.
 */
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Surface.Presentation.Controls;
using ScrumTable.Config.ConfigManagement;
using Unity;

namespace ScrumTable.UI.View.WinTouch.UserControls.View.Screens
{
    /// <summary>
    /// The settings of the program, saved with the Save button.
    /// </summary>
    public class ConfigSetting : ScrumUserControl
    {
        private ConfigManager _configManager;

        [Dependency]
        public ConfigManager ConfigManager
        {
            get { return _configManager; }
            set
            {
                // The field is set first because AddSetting binds to it.
                _configManager = value;
                var panel = new StackPanel();
                AddSetting(panel, "Bugs belong to stories", "Config.IsBugUserStory");
                AddSetting(panel, "Highest stack rank first", "Config.IsStackRankDescending");
                AddSetting(panel, "Use all screens", "Config.MultiScreenModeEnabled");
                AddSetting(panel, "Show the resize button", "Config.ShowResizeButton");
                AddSetting(panel, "Show the custom scrum map", "Config.ShowCustomScrumMap");
                AddSetting(panel, "On-screen keyboard", "OnboardKeyboardEnabled");
                var save = new SurfaceButton { Content = "Save" };
                save.Click += (sender, e) => _configManager.Save();
                panel.Children.Add(save);
                Content = panel;
            }
        }

        private void AddSetting(Panel panel, string text, string path)
        {
            var box = new SurfaceCheckBox { Content = text };
            // The binding source is the manager itself, so the paths start from it. Five of them
            // read its Config object, and the keyboard setting is a property of the manager.
            box.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding(path) { Source = _configManager, Mode = BindingMode.TwoWay });
            panel.Children.Add(box);
        }
    }
}
