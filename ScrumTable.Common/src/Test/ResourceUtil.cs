/*
 * Resolves a test resource path by trying testDir first and then its out subfolder.
 */
using System.IO;

namespace ScrumTable.Common.Test
{
    public static class ResourceUtil
    {
        private const string DefaultOutFolder = "out";

        public static string CombineToProjectPath(string testDir, string toCombine)
        {
            string combinedPath = Path.Combine(testDir, toCombine);
            // The fallback path is returned even if no file exists there either.
            if (!File.Exists(combinedPath))
            {
                combinedPath = Path.Combine(Path.Combine(testDir, DefaultOutFolder), toCombine);
            }
            return combinedPath;
        }
    }
}
