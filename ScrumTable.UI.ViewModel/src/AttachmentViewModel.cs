using System;
using System.IO;
using System.Linq;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common;

namespace ScrumTable.UI.ViewModel
{
    /// <summary>
    /// An attachment of a story, task or bug as the drawing pad shows it.
    /// </summary>
    public class AttachmentViewModel : ViewModelBase
    {
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".tif", ".tiff" };
        private bool _isSaved = true;

        public AttachmentViewModel(Attachment attachment)
        {
            PreCondition.AssertNotNull(attachment, "attachment");
            Original = attachment;
        }

        public Attachment Original { get; private set; }

        public string Name
        {
            get { return Original.Name; }
        }

        public Uri Uri
        {
            get { return Original.Uri; }
        }

        /// <summary>
        /// The story, task or bug the attachment belongs to.
        /// </summary>
        public ScrumItemBase Parent
        {
            get { return Original.Parent as ScrumItemBase; }
        }

        /// <summary>
        /// Whether the attachment is an image file, which the drawing pad can show.
        /// </summary>
        public bool IsImage
        {
            get { return Uri != null && ImageExtensions.Contains(Path.GetExtension(Uri.ToLocalPathOrName()).ToLowerInvariant()); }
        }

        /// <summary>
        /// Whether the drawing on the attachment is saved.
        /// </summary>
        public bool IsSaved
        {
            get { return _isSaved; }
            set
            {
                _isSaved = value;
                SendPropertyChanged("IsSaved");
            }
        }
    }

    internal static class AttachmentUriUtil
    {
        internal static string ToLocalPathOrName(this Uri uri)
        {
            return uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString;
        }
    }
}
