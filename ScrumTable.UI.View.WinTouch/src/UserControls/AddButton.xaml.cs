/*
 * Shows an "add" button whose background icon depends on the kind of item it adds. The constructor
 * shows the generic add icon. Setting ButtonType stores the value and replaces the background with
 * the matching ImageBrush from the application-wide resources.
 */
using System.Windows;
using System.Windows.Media;

namespace ScrumTable.UI.View.WinTouch.UserControls
{
    public partial class AddButton
    {
        /// <summary>
        /// Backing field for ButtonType; until the setter runs it holds default(AddButtonType),
        /// even though the constructor already shows the generic icon.
        /// </summary>
        private AddButtonType _type;

        public AddButtonType ButtonType
        {
            get { return _type; }
            set
            {
                _type = value;

                // Each listed type has its own resource key; any other value falls back to the
                // generic "IconAdd" brush.
                switch (value)
                {
                    case AddButtonType.Story:
                        Background = (ImageBrush)Application.Current.Resources["IconAddUserStory"];
                        break;
                    case AddButtonType.Task:
                        Background = (ImageBrush)Application.Current.Resources["IconAddTask"];
                        break;
                    case AddButtonType.Bug:
                        Background = (ImageBrush)Application.Current.Resources["IconAddBug"];
                        break;
                    case AddButtonType.Attachment:
                        Background = (ImageBrush)Application.Current.Resources["IconAddAttachment"];
                        break;
                    default:
                        Background = (ImageBrush)Application.Current.Resources["IconAdd"];
                        break;
                }
            }
        }

        public AddButton()
        {
            InitializeComponent();
            // Shows the generic icon so a button whose ButtonType is never set still has one.
            Background = (ImageBrush)Application.Current.Resources["IconAdd"];
        }
    }
}
