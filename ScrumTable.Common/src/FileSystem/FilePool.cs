using System;
using System.IO;

namespace ScrumTable.Common.FileSystem
{
    /// <summary>
    /// Hands out copies of files in folders of their own below the temp folder.
    /// </summary>
    public class FilePool
    {
        public static readonly FilePool Default = new FilePool();

        /// <summary>
        /// Copies the file at the given uri into a new temp folder, as folderName/fileName.
        /// Disposing the handle deletes the copy with its folders.
        /// </summary>
        public FilePoolHandle CreateInTempFrom(Uri source, string folderName, string fileName)
        {
            PreCondition.AssertNotNull(source, "source");
            PreCondition.AssertNotNullOrEmpty(folderName, "folderName");
            PreCondition.AssertNotNullOrEmpty(fileName, "fileName");

            DirectoryInfo root = DataFolderUtil.CreateRandomFolderInTemp();
            string folder = Path.Combine(root.FullName, folderName);
            Directory.CreateDirectory(folder);
            string filePath = Path.Combine(folder, fileName);
            File.Copy(source.ToLocalPath(), filePath);
            return new FilePoolHandle(root.FullName, filePath);
        }
    }

    /// <summary>
    /// A file copy of the pool; disposing it deletes the copy.
    /// </summary>
    public class FilePoolHandle : IDisposable
    {
        private readonly string _rootFolder;

        internal FilePoolHandle(string rootFolder, string fullPath)
        {
            _rootFolder = rootFolder;
            FullPath = fullPath;
        }

        public string FullPath { get; private set; }

        public void Dispose()
        {
            if (Directory.Exists(_rootFolder))
            {
                Directory.Delete(_rootFolder, true);
            }
        }
    }
}
