using System.IO;

namespace ScrumTable.UI.View.WinTouch.CustomControl
{
    public partial class ValidateTextBox
    {
        /// <summary>
        /// Where ValidateFileName is set, the text must be a file name: not empty, and without
        /// characters a file name cannot hold.
        /// </summary>
        private bool ValidateAsFileName()
        {
            return !ValidateFileName || (!string.IsNullOrWhiteSpace(Text) && Text.IndexOfAny(Path.GetInvalidFileNameChars()) < 0);
        }
    }
}
