using System.Windows.Input;

namespace ScrumTable.UI.View.Command
{
    /// <summary>
    /// The commands the screens send up to the screen that handles them.
    /// </summary>
    public static class CommandLib
    {
        /// <summary>A planning poker card was chosen as the points of a story; the parameter is the card.</summary>
        public static readonly RoutedUICommand SelectStoryPoint = new RoutedUICommand("Select story points", "SelectStoryPoint", typeof(CommandLib));

        /// <summary>A sprint of the velocity chart was chosen; the parameter is its velocity data.</summary>
        public static readonly RoutedUICommand SelectVelocity = new RoutedUICommand("Select sprint", "SelectVelocity", typeof(CommandLib));
    }
}
