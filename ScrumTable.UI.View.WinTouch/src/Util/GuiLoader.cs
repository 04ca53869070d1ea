using System.IO;
using ScrumTable.Common.FileSystem;

namespace ScrumTable.UI.View.WinTouch.Util
{
    /// <summary>
    /// Reads the custom layouts a team can give a part of the view: the XAML file named after
    /// the part in the Gui folder of the user's config folder.
    /// </summary>
    public static class GuiLoader
    {
        private const string GuiFolder = "Gui";

        /// <summary>
        /// The XAML of the part's custom layout, or null where there is none.
        /// </summary>
        public static string GetCustomGuiFor(string partName)
        {
            string path = Path.Combine(DataFolderUtil.GetConfigPath(), GuiFolder, partName + ".xaml");
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
    }
}
