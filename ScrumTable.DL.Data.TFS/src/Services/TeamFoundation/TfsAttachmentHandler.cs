/*
 * Exposes the attachments of one work item as TfsAttachment objects, and adds, replaces or looks
 * up attachments in that work item's attachment collection. The create and replace methods first
 * remove the attachments being superseded. They then add a new Attachment and return a
 * TfsAttachment that owns the supplied or generated local path, so disposing that wrapper deletes
 * the path's directory if present. No method here saves the work item; every change stays on the
 * in-memory collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.Common;
using ScrumTable.Common.Net;
using ScrumTable.Common.Security;
using Attachment = Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment;

namespace ScrumTable.DL.Data.TFS.Services.TeamFoundation {
    public class TfsAttachmentHandler : IEnumerable<TfsAttachment> {
        private readonly WorkItem _workItem;
        private readonly ConnectionInformation _connectionInfo;

        public TfsAttachmentHandler(WorkItem workItem, ConnectionInformation connectionInfo) {
            PreCondition.AssertNotNull(workItem, "workItem");
            PreCondition.AssertNotNull(connectionInfo, "connectionInfo");

            _workItem = workItem;
            _connectionInfo = connectionInfo;
        }

        public IEnumerator<TfsAttachment> GetEnumerator() {
            for (int i = 0; i < _workItem.Attachments.Count; i++) {
                // Each enumeration creates fresh wrappers with no owned path, so disposing them
                // deletes nothing.
                yield return new TfsAttachment(_workItem.Attachments[i]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public Uri TryGetAttachmentUri(string attachmentName) {
            Attachment attachment = TryGetAttachmentInternal(attachmentName);
            if (attachment == null)
                return null;
            return attachment.Uri;
        }

        public TfsAttachment CreateAttachment(string fileName, string fileContent)
        {
            PreCondition.AssertNotNullOrEmpty(fileName, "fileName");

            // The content, followed by a line break, is written to a file of the given name inside
            // a new random temp folder before any existing attachments with that name are removed.
            string filePath = CreateAttachmentFileOnDisk(fileName, fileContent);

            RemoveAttachments(fileName);

            var attachment = new Attachment(filePath);
            _workItem.Attachments.Add(attachment);
            return new TfsAttachment(attachment, filePath);
        }

        public TfsAttachment CreateAttachment(int fileId, string comment, Uri localPath) {
            PreCondition.AssertNotNull(localPath, "localPath");

            // Only the last attachment whose URI yields fileId is removed; passing DefaultId (-1)
            // removes the last attachment without a parsable FileID, such as one whose Uri is
            // null.
            RemoveAttachmentById(fileId);

            var attachment = new Attachment(localPath.ToLocalPath(), comment);
            _workItem.Attachments.Add(attachment);
            return new TfsAttachment(attachment, localPath.ToLocalPath());
        }

        public TfsAttachment ReplaceAttachment(int fileId, string commentPrefix, string localPath) {
            PreCondition.AssertNotNullOrEmpty(localPath, "localPath");

            RemoveAttachmentById(fileId);

            // The comment carries the path in the bracket form that TfsAttachment.LocalPath parses
            // back out.
            string comment = EvaluateComment(commentPrefix ?? String.Empty, localPath);
            var attachment = new Attachment(localPath, comment);

            _workItem.Attachments.Add(attachment);
            return new TfsAttachment(attachment, localPath);
        }

        private string EvaluateComment(string commentPrefix, string fileUniqueId ) {
            string comment = TfsAttachment.CommentIdStart + fileUniqueId + TfsAttachment.CommentIdEnd;

            string toTest = commentPrefix + comment;
            // The prefix is dropped once prefix plus bracketed path reaches 255 characters: a
            // 10-character prefix with a 250-character path gives 262, so only the 252-character
            // bracketed path is kept.
            return toTest.Length < 255 ? toTest : comment;
        }

        private string CreateAttachmentFileOnDisk(string fileName, string fileContent) {
            string filePath = System.IO.Path.Combine(ScrumTable.Common.FileSystem.DataFolderUtil.CreateRandomFolderInTemp().FullName, fileName);
            using (var writer = System.IO.File.CreateText( filePath)) {
                writer.WriteLine(fileContent);
            }

            return filePath;
        }

        private void RemoveAttachments(string fileName) {
            // Walking backwards keeps RemoveAt from shifting entries not yet visited, so every
            // name match is removed.
            for (int i = _workItem.Attachments.Count - 1; i > -1; i--) {
                if (_workItem.Attachments[i].Name == fileName) {
                    _workItem.Attachments.RemoveAt(i);
                }
            }
        }

        private Attachment RemoveAttachmentById(int attachmentId) {
            for (int i = _workItem.Attachments.Count - 1; i > -1; i--) {
                if (TfsAttachment.TryGetIdFromAttachmentUri(_workItem.Attachments[i]) == attachmentId) {
                    var attachment = _workItem.Attachments[i];
                    _workItem.Attachments.RemoveAt(i);
                    return attachment;
                }
            }
            return null;
        }

        private Attachment TryGetAttachmentInternal(string attachmentName) {
            DateTime lastTime = DateTime.MinValue;
            Attachment result = null;

            // Picks the same-named attachment with the latest LastWriteTime; on a tie the earlier
            // index wins, an attachment whose LastWriteTime equals DateTime.MinValue is never
            // picked, and no match returns null.
            for (int i = 0; i < _workItem.Attachments.Count; i++)
                if (_workItem.Attachments[i].Name == attachmentName && _workItem.Attachments[i].LastWriteTime > lastTime) {
                    result = _workItem.Attachments[i];
                    lastTime = _workItem.Attachments[i].LastWriteTime;
                }
            return result;
        }

        private string DownloadAttachment( Uri attachmentUri)
        {
             return WebRequestUtil.TryDownloadTextData(WebRequest.Create(attachmentUri), _connectionInfo.NetworkCredentials);
        }
    }
}
