using System;
using System.IO;

namespace ScrumTable.Common.FileSystem
{
    public static class DirectoryUtil
    {
        public static DirectoryInfo EnsureExists(string path)
        {
            PreCondition.AssertNotNullOrEmpty(path, "path");
            return EnsureExists(new DirectoryInfo(path));
        }

        public static DirectoryInfo EnsureExists(DirectoryInfo directory)
        {
            PreCondition.AssertNotNull(directory, "directory");

            if (!directory.Exists)
            {
                directory.Create();
            }
            return directory;
        }

        /// <summary>
        /// Creates the folder if it is missing and then hands it to the fill action, which
        /// places its first content there.
        /// </summary>
        public static DirectoryInfo EnsureExistsFrom(string path, Action<DirectoryInfo> fillAction)
        {
            PreCondition.AssertNotNullOrEmpty(path, "path");
            PreCondition.AssertNotNull(fillAction, "fillAction");

            DirectoryInfo directory = new DirectoryInfo(path);
            if (!directory.Exists)
            {
                directory.Create();
                fillAction(directory);
            }
            return directory;
        }

        /// <summary>
        /// Creates the folder if it is missing; returns false where that fails.
        /// </summary>
        public static bool TryCreate(string path)
        {
            try
            {
                EnsureExists(path);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
