/*
 * Stores the target of an absolute URI as a local file and returns a link to it. A file URI is
 * copied to the target path unless it is already there or in that folder. Any other URI is fetched
 * with WebRequest using the connection's credentials. If the response is HTML, the link marked
 * with SRC in it is fetched as a second request. Any exception is logged, and the result is then
 * UriUtil.Empty.
 */
using System;
using System.Net;
using System.IO;

using ScrumTable.Common;
using ScrumTable.Common.Logging;
using ScrumTable.Common.Security;
using ScrumTable.Common.Text;

namespace ScrumTable.DL.Data.Common.Serialization
{
	public class DataResolver : IDataResolver
	{
		#region Private Const

		private const string RequestMethod = "GET";
		/// <summary>
		/// The timeout for each request, in milliseconds (20 seconds).
		/// </summary>
		private const int RequestTimeout = 20000;
		/// <summary>
		/// The markers around the link taken from an HTML response.
		/// </summary>
		private const string SrcBegin = "SRC=\"";
		private const string SrcEnd = "\"";

		#endregion

        #region Private Fields

		private readonly ConnectionInformation _connectionCtx;

        #endregion

        #region Constructor

		public DataResolver(ConnectionInformation information)
		{
			PreCondition.AssertNotNull(information, "information");

			_connectionCtx = information;
		}

        #endregion

        #region API

		public Uri ResolveTo(string recommendedPath, Uri toDownload)
		{
			try {
				// The target path gets the source's extension. For example, recommendedPath att/1
				// with a source ending in pic.png gives att/1.png.
				return ResolveToSave(recommendedPath + Path.GetExtension(toDownload.ToLocalPath()), toDownload);
			}
			catch (Exception ex) {
				// Copy errors, network errors and timeouts all end here, so callers get an empty
				// URI instead of an exception.
				Logger<DataResolver>.Warn("File with url could not be resolved.", ex);

				return UriUtil.Empty;
			}
		}

        #endregion

        #region Utils

		private Uri ResolveToSave(string recommendedOutputFilePath, Uri toDownload)
		{
			if (toDownload.IsFile)
				return SaveFormFilePath(recommendedOutputFilePath, toDownload);
			
			return SaveFromWeb(recommendedOutputFilePath, toDownload);
		}

		private Uri SaveFormFilePath(string recommendedOutputFilePath, Uri toDownload)
		{
			string localFilePath = toDownload.ToLocalPath();

			// Copies only when the source is neither the target path itself nor already under the
			// target's folder. Otherwise the original URI is returned unchanged.
			if (localFilePath != recommendedOutputFilePath && //< Somebody wants to copy the file into the attachment folder...
				 !localFilePath.StartsWith(Path.GetDirectoryName(recommendedOutputFilePath))) //< Somebody already drag and dropped this file into the attachment folder...
			{
				// We need to copy the source file because it still can be in use by the client, once we download it we're sure it isn't locked by another application.
				File.Copy(toDownload.ToLocalPath(), recommendedOutputFilePath, true);

				// A relative URI holding only the copied file's name.
				return new Uri(Path.GetFileName(recommendedOutputFilePath), UriKind.RelativeOrAbsolute);
			}

			return toDownload;
		}

		private Uri SaveFromWeb(string recommendedOutputFilePath, Uri toDownload)
		{
			// The folder of this assembly. Stored paths under it are returned relative to it.
			string serverUrlBase = Path.GetDirectoryName(GetType().Assembly.Location);

			Uri linkToIndirectFile = TryStoreFileWithHtml(ref recommendedOutputFilePath, toDownload);

			// The second request happens only when the first response was HTML. Credentials are
			// sent again only if the link has the same scheme and server as the original URI.
			if (linkToIndirectFile != null)
				TryStoreFile(ref recommendedOutputFilePath, linkToIndirectFile,
					Uri.Compare(toDownload, linkToIndirectFile, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0);

			// Removes the base folder and its separator. For example, base C:\app with
			// C:\app\att\1.png gives att\1.png.
			if (recommendedOutputFilePath.StartsWith(serverUrlBase))
				return new Uri(recommendedOutputFilePath.Substring(serverUrlBase.Length + 1), UriKind.RelativeOrAbsolute);
			return new Uri(Path.GetFileName(recommendedOutputFilePath), UriKind.RelativeOrAbsolute);
		}

		private Uri TryStoreFileWithHtml(ref string filePath, Uri toDownload)
		{
			Uri link = null;

			var request = WebRequest.Create(toDownload);
			request.Credentials = _connectionCtx.NetworkCredentials;
			request.Method = RequestMethod;
			request.Timeout = RequestTimeout;

			using (WebResponse response = request.GetResponse()) {
				if (IsHtml(response.ContentType))
					link = DownloadAndParseHtmlFile(response.GetResponseStream());
				else {
					// Through ref, this updates the caller's path to an extension taken from the
					// content type, so the saved name can differ from the one built in ResolveTo.
					filePath = Path.ChangeExtension(filePath, GetExtension(response.ContentType));
					DownloadFile(filePath, response.GetResponseStream());
				}
			}

			return link;
		}

		/// <summary>
		/// This overload always sends the connection's credentials.
		/// </summary>
		private void TryStoreFile(ref string filePath, Uri toDownload)
		{
			TryStoreFile(ref filePath, toDownload, true);
		}

		private void TryStoreFile(ref string filePath, Uri toDownload, bool withCredentials)
		{
			var request = WebRequest.Create(toDownload);
			if (withCredentials)
				request.Credentials = _connectionCtx.NetworkCredentials;
			request.Method = RequestMethod;
			request.Timeout = RequestTimeout;

			using (WebResponse response = request.GetResponse()) {
				filePath = Path.ChangeExtension(filePath, GetExtension(response.ContentType));
				DownloadFile(filePath, response.GetResponseStream());
			}
		}

		private Uri DownloadAndParseHtmlFile(Stream toProcess)
		{
			using (var streamReader = new StreamReader(toProcess)) {
				// A non-empty body is narrowed by StringUtil.CutOff with the SRC markers. An empty
				// body makes new Uri throw, and ResolveTo turns that into an empty result.
				string filePath = streamReader.ReadToEnd();

				if (!string.IsNullOrEmpty(filePath))
					filePath = StringUtil.CutOff(filePath, SrcBegin, SrcEnd);

				return new Uri(filePath);
			}
		}

		private void DownloadFile(string filePath, Stream toProcess)
		{
			// Copies 1 KB at a time until Read returns 0. The response stream is disposed here,
			// and FileMode.Create overwrites any existing file.
			using (Stream inStream = toProcess)
			using (var outStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Write)) {
				int numBytesRead;
				var buf = new byte[1024];

				do {
					numBytesRead = inStream.Read(buf, 0, buf.Length);
					outStream.Write(buf, 0, numBytesRead);
				} while (numBytesRead > 0);
			}
		}

		/// <summary>
		/// An exact match, so a content type with parameters, such as a charset suffix, is not
		/// treated as HTML.
		/// </summary>
		private bool IsHtml(string contentType) { return contentType == "text/html"; }

		/// <summary>
		/// Only the exact image types listed get their extension. Every other type, including ones
		/// with parameters, is saved as .bin.
		/// </summary>
		private string GetExtension(string contentType)
		{
			switch (contentType) {
				case "image/jpeg":
					return "jpg";
				case "image/gif":
					return "gif";
				case "image/x-png":
				case "image/png":
					return "png";
				default:
					return "bin";
			}
		}

        #endregion
	}
}
