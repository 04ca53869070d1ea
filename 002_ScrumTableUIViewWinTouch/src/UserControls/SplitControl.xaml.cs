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

        /// <summary>
        /// ControlHeader and ControlBody stay null here. ReleaseManagedResources expects both to be
        /// set.
        /// </summary>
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

            foreach (var control in body)
            {
                // Each tab is named after its target. IsTargetInContext and OpenTarget find tabs
                // by this name.
                TabView.Items.Add(new TabItem { Name = control.Key.ToString(), Content = control.Value });
            }
        }

        protected override void ReleaseManagedResources()
        {
            // The dictionary is the one passed in, so Clear empties the caller's instance too.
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

        public bool IsTargetInContext(NavigationTarget target)
        {
            var name = target.ToString();

            return TabView.Items.Cast<TabItem>().Any(item => item.Name == name);
        }

        public void OpenTarget(NavigationTarget target)
        {
            var name = target.ToString();

            // Selects every tab whose name matches. If none matches, the selection stays
            // unchanged.
            foreach (var item in TabView.Items.Cast<TabItem>().Where(item => item.Name == name))
            {
                item.IsSelected = true;
            }
        }

        #endregion
    }
}
