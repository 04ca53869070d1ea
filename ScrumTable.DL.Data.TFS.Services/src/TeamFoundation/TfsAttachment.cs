namespace ScrumTable.DL.Data.TFS.Services.TeamFoundation
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Web;

    using Microsoft.TeamFoundation.WorkItemTracking.Client;

    using ScrumTable.Common;
    using ScrumTable.Common.Collections;

    /// <summary>
    ///   Represents a team foundation attachment.
    /// </summary>
    public class TfsAttachment : DisposeBase
    {
        #region Constants and Fields

        /// <summary>
        ///   The default identifier.
        /// </summary>
        public const int DefaultId = -1;

        /// <summary>
        ///   If set as comment start - will indicate that the attachment has data locally.
        /// </summary>
        internal const char CommentIdStart = '[';

        /// <summary>
        ///   If set as comment end - will indicate that the attachment has data locally.
        /// </summary>
        internal const char CommentIdEnd = ']';

        /// <summary>
        ///   The identifier.
        /// </summary>
        private readonly int _id;

        /// <summary>
        ///   The data.
        /// </summary>
        private readonly Attachment _data;

        /// <summary>
        ///   The file path.
        /// </summary>
        private string _filePath;

        /// <summary>
        ///   The file path given to the constructor.
        /// </summary>
        private readonly string _ownedFilePath;

        #endregion

        #region Properties

        /// <summary>
        ///   Gets or sets the property data.
        /// </summary>
        public IDictionary<string, IDisposable> PropertyData { get; private set; }

        /// <summary>
        ///   Gets the identifier.
        /// </summary>
        public int Id
        {
            get
            {
                return this._id;
            }
        }

        /// <summary>
        ///   Gets the data.
        /// </summary>
        public Attachment Data
        {
            get
            {
                return this._data;
            }
        }

        /// <summary>
        ///   Gets the local path.
        /// </summary>
        public string LocalPath
        {
            get
            {
                // The path is parsed from the comment only once and cached; a path given to the
                // constructor is never overridden by the comment.
                if (this._data != null && this._filePath == null)
                {
                    string comment = this._data.Comment ?? string.Empty;
                    string refComment = comment;
                    // Only the first line of the comment is inspected, so text after a newline
                    // cannot hide or fake the closing bracket.
                    int indexOfNewLine = refComment.IndexOf(Environment.NewLine);
                    if (indexOfNewLine != -1)
                    {
                        refComment = comment.Substring(0, indexOfNewLine);
                    }

                    // The marker must end the first line: for "note [C:\tmp\a]" the path is
                    // "C:\tmp\a". A '[' without a trailing ']' yields no path.
                    int indicateLocalDataStart = refComment.IndexOf(CommentIdStart);
                    if (indicateLocalDataStart != -1)
                    {
                        if (refComment.EndsWith(CommentIdEnd.ToString()))
                        {
                            // The length drops both brackets: start at the character after '[',
                            // take everything up to but not including the final ']'.
                            this._filePath = refComment.Substring(indicateLocalDataStart + 1, refComment.Length - indicateLocalDataStart - 2);
                        }
                    }
                }

                return this._filePath;
            }
        }

        #endregion

        #region .ctor

        /// <summary>
        ///   Initializes a new instance of the <see cref="TfsAttachment" /> class.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="filePath">
        /// The file path.
        /// </param>
        internal TfsAttachment(Attachment data, string filePath = null)
        {
            PreCondition.AssertNotNull(data, "data");

            this.PropertyData = new Dictionary<string, IDisposable>();
            this._data = data;
            // The id comes from the FileID query value of the URI, so attachments without that
            // parameter all share DefaultId.
            this._id = TryGetIdFromAttachmentUri(data);
            this._filePath = filePath;
            this._ownedFilePath = filePath;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Tries to get the Attachment ID.
        /// </summary>
        /// <param name="toGetId">
        /// From which value to retry the attachment ID.
        /// </param>
        /// <returns>
        /// The attachment ID if parsed from Uri <see cref="DefaultId"/> otherwise
        /// </returns>
        /// <remarks>
        /// Tfs attachment Ids are non unique. Each attachment has the same Id. The id can be extracted from URI FileId property.
        /// http://.../_workitems/FABRIKAM/RecentActivityAttachment/9077?res=0
        /// http://.../_workitems/FABRIKAM/RecentActivityAttachment/9077?res=3
        /// http://.../_workitems/FABRIKAM/RecentActivityAttachment/9077?res=1&output=0
        /// http://.../_workitems/FABRIKAM/RecentActivityAttachment/9077?res=1&output=1
        /// http://.../_workitems/FABRIKAM/RecentActivityAttachment/9077?res=1&output=2
        /// http://.../_workitems/FABRIKAM/RecentActivityAttachment/9077?res=1&output=3
        /// The WorkItemTrackingResource dependend on serverside configuration can be contained within the url.
        /// This method supports only Uri ending with FileID=Value.
        /// </remarks>
        public static int TryGetIdFromAttachmentUri(Attachment toGetId)
        {
            if (toGetId == null || toGetId.Uri == null)
            {
                return DefaultId;
            }

            return TryGetIdFromAttachmentUri(toGetId.Uri);
        }

        #endregion

        #region Protected methods

        /// <summary>
        ///   Releases managed resources.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            // Every property value is owned by this attachment and disposed with it; null entries
            // are skipped.
            this.PropertyData.ForEach(pair =>
                {
                    if (pair.Value != null)
                    {
                        pair.Value.Dispose();
                    }
                });

            // The local path given to the constructor is treated as a directory and deleted
            // recursively, including any files other code placed there.
            if (this._ownedFilePath != null)
            {
                var directoryContainingLocalAttachments = new DirectoryInfo(this._ownedFilePath);
                if (directoryContainingLocalAttachments.Exists)
                {
                    directoryContainingLocalAttachments.Delete(true);
                }
            }
        }

        #endregion

        #region Hidden methods

        /// <summary>
        ///   Gets the id from attachment URI.
        /// </summary>
        /// <param name="attaUri">
        /// The Uri referencing the attachment.
        /// </param>
        /// <returns>
        /// -1 or the Id described as attachment ID in the Uri.
        /// </returns>
        private static int TryGetIdFromAttachmentUri(Uri attaUri)
        {
            // A URI without a query has no FileID, so the default is returned before parsing.
            if (string.IsNullOrEmpty(attaUri.Query))
            {
                return DefaultId;
            }

            System.Collections.Specialized.NameValueCollection parameter = HttpUtility.ParseQueryString(attaUri.Query);
            // The lookup is by the exact key "FileID"; for "?FileID=9077" the result is 9077, and
            // a non-numeric value falls back to DefaultId.
            string fileId = parameter["FileID"];
            int attachmentId;
            if (!string.IsNullOrEmpty(fileId) 
                && int.TryParse(fileId, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out attachmentId))
            {
                return attachmentId;
            }

            return DefaultId;
        }

        #endregion
    }
}
