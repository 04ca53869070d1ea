/*
 * Hosts a header control above a tab view that holds one body control per navigation target. The
 * constructor places the header, then adds one tab per dictionary entry. If the header is a menu,
 * each tab is titled with the matching menu entry's name. IsTargetInContext and OpenTarget find
 * tabs by name after stripping the "NoWizard" suffix, so they rely on the names given at
 * construction. Releasing disposes every body control and the header, then clears both the
 * dictionary and the tabs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using ScrumTable.UI.ViewModel.Controller;

namespace ScrumTable.UI.View.WinTouch.UserControls
{
    public partial class SplitControl : ScrumUserControl
    {
        #region Properties

        public ScrumUserControl ControlHeader { get; set; }

        public IDictionary<NavigationTarget, ScrumUserControl> ControlBody { get; set; }

        #endregion

        #region Constructors

        public SplitControl()
        {
            InitializeComponent();
        }

        public SplitControl(ScrumUserControl header, IDictionary<NavigationTarget, ScrumUserControl> body)
        {
            ControlHeader = header;
            ControlBody = body;

            InitializeComponent();

            Header.Children.Add(ControlHeader);

            // A tab's header is the name of the menu entry that leads to its screen.
            var menu = header as Menu.IMenu;
            foreach (var control in body)
            {
                // Flattens each top-level entry with its children, placing the children before the
                // parent, and takes the first entry whose target equals the key. With no match, or
                // no menu, the key's text is used as the title.
                var entry = (menu == null) ? null : menu.Entries.SelectMany(meeting => meeting.Children.Concat(new[] { meeting }))
                    .FirstOrDefault(candidate => candidate.NavigatonTarget == control.Key);
                // The tab's Name is always the key's text, whatever title is shown. GetTabName
                // results are compared against this Name.
                TabView.Items.Add(new TabItem { Name = control.Key.ToString(), Header = (entry == null) ? control.Key.ToString() : entry.Name, Content = control.Value });
            }
        }

        protected override void ReleaseManagedResources()
        {
            // Body controls are disposed before the header, and only afterwards are both
            // collections emptied.
            foreach (var value in ControlBody.Values)
            {
                value.Dispose();
            }

            ControlHeader.Dispose();

            ControlBody.Clear();
            TabView.Items.Clear();

            base.ReleaseManagedResources();
        }

        #endregion

        #region Members

        /// <summary>
        /// The name of the tab that shows the target; a target without the wizard is shown in the
        /// tab of its screen.
        /// </summary>
        private static string GetTabName(NavigationTarget target)
        {
            var name = target.ToString();
            // A target named XNoWizard yields X, so it finds the tab for X. Any other name is
            // returned unchanged.
            return name.EndsWith("NoWizard") ? name.Substring(0, name.Length - "NoWizard".Length) : name;
        }

        public bool IsTargetInContext(NavigationTarget target)
        {
            var name = GetTabName(target);

            return TabView.Items.Cast<TabItem>().Any(item => item.Name == name);
        }

        public void OpenTarget(NavigationTarget target)
        {
            var name = GetTabName(target);

            // Selects every tab whose name matches. Nothing changes if none does.
            foreach (var item in TabView.Items.Cast<TabItem>().Where(item => item.Name == name))
            {
                item.IsSelected = true;
            }
        }

        #endregion
    }
}
