using System;
using System.IO;
using System.Net;
using ScrumTable.Common.Logging;

namespace ScrumTable.Common.Net
{
    /// <summary>
    /// Contains helper methods for web requests.
    /// </summary>
    public static class WebRequestUtil
    {
        /// <summary>
        /// Downloads the text the request answers with, or returns null if the download fails.
        /// </summary>
        public static string TryDownloadTextData(WebRequest request, ICredentials credentials)
        {
            PreCondition.AssertNotNull(request, "request");

            request.Credentials = credentials;
            try
            {
                using (WebResponse response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                Logger<WebRequest>.Warn(Properties.Resources.ExcWebRequestUtilDownloadFailed, e);
                return null;
            }
        }
    }
}
