/*
 * Wraps a work item tracking Attachment together with its numeric file id, a local file path and a
 * set of disposable property values. The constructor reads the id once, from the FileID query
 * parameter of the attachment URI. The local path is either passed in by the creator or parsed
 * lazily from a bracketed path in the attachment comment. Disposal releases the property values
 * and removes the directory at the path given to the constructor, if one exists there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.Common;
using ScrumTable.Common.Collections;

namespace ScrumTable.DL.Data.TFS.Services.TeamFoundation {
    public class TfsAttachment : DisposeBase {
        public const int DefaultId = -1;
        internal const char CommentIdStart = '[';
        internal const char CommentIdEnd = ']';

        private readonly int _id;
        private readonly Attachment _data;
        private string _filePath;
        private readonly string _ownedFilePath;

        public IDictionary<string, IDisposable> PropertyData { get; private set; }

        public int Id {
            get { return _id; }
        }

        public Attachment Data {
            get { return _data; }
        }

        public string LocalPath {
            get {
                // The comment is parsed only when no path was supplied; a successful parse is
                // cached, while a failed one leaves null and is retried on each read.
                if (this._data != null && this._filePath == null)
                {
                    var comment = this._data.Comment ?? String.Empty;

                    var commentToUse = comment;
                    var lineFeedIndex = commentToUse.IndexOf(Environment.NewLine);
                    if (lineFeedIndex != -1)
                        commentToUse = comment.Substring(0, lineFeedIndex);

                    // The first line must contain '[' and end with ']'; the path is everything
                    // between the first '[' and the final character, so "Board [C:\d\f.xml]" gives
                    // C:\d\f.xml.
                    int index = commentToUse.IndexOf(CommentIdStart);
                    if ( index != -1) {
                        if ( commentToUse.EndsWith( CommentIdEnd.ToString()))
                        {
                            this._filePath = commentToUse.Substring(index + 1, commentToUse.Length-index-2);
                        }
                    }
                }
                return this._filePath;
            }
        }

        internal TfsAttachment(Attachment data, string filePath = null) {
            PreCondition.AssertNotNull(data, "data");

            PropertyData = new Dictionary< string, IDisposable>( 0);
            _data = data;
            _id = TryGetIdFromAttachmentUri(data);
            _filePath = filePath;
            _ownedFilePath = filePath;
        }

        public static int TryGetIdFromAttachmentUri(Attachment toGetId) {
            return toGetId == null || toGetId.Uri == null ? DefaultId : TryGetIdFromAttachmentUri(toGetId.Uri);
        }

        private static int TryGetIdFromAttachmentUri(Uri attaUri) {
            if(string.IsNullOrEmpty(attaUri.Query))
                return DefaultId;

            // For a URI whose query has FileID=42 this returns 42; a missing, empty or non-integer
            // value falls back to DefaultId (-1).
            string idStr = HttpUtility.ParseQueryString(attaUri.Query)["FileID"];
            int result;
            if (!string.IsNullOrEmpty(idStr) &&
                int.TryParse(idStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                return result;

            return DefaultId;
        }

        protected override void ReleaseManagedResources() {
            EnumerableUtil.ForEach(PropertyData, pair =>
                {
                    // Property values are disposed before the directory is removed, and null
                    // entries are skipped.
                    if (pair.Value != null)
                        pair.Value.Dispose();
                });

            // Only the path given to the constructor is deleted, never one read from the comment.
            if (_ownedFilePath != null) {
                var directoryInfo = new DirectoryInfo(_ownedFilePath);

                // Delete will delete both contents and directory ( recursive deletion)
                if (directoryInfo.Exists)
                    directoryInfo.Delete(true);
            }
        }
    }
}
