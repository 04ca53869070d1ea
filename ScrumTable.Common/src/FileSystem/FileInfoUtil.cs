/*
 * File helpers that write a stream to a file, recreate a file for writing, copy a file into a
 * fresh temporary folder and probe whether a file is locked. TemporaryCopy hands back a private
 * disposable whose Dispose deletes the copy's whole folder, so the copy is usable only until then.
 */
using System;
using System.IO;

namespace ScrumTable.Common.FileSystem
{
    public static class FileInfoUtil
    {
        public static void SaveStreamTo(String filePath, Stream inputStream)
        {
            // The target folder is created first so File.Create can succeed; inputStream is
            // disposed here and must report its Length, because its whole content is read into one
            // buffer.
            DirectoryUtil.EnsureExists(Path.GetDirectoryName(filePath));
            using (FileStream fileStreamCore = File.Create(filePath))
            {
                using (inputStream)
                {
                    Byte[] data = new Byte[inputStream.Length];
                    inputStream.Read(data, 0, data.Length);
                    fileStreamCore.Write(data, 0, data.Length);
                }
            }
        }

        public static FileStream OpenNewForWriting(this String filePath)
        {
            // Any existing file is deleted first, because CreateNew fails when the file already
            // exists.
            if (File.Exists(filePath)) File.Delete(filePath);
            return File.Open(filePath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Write);
        }

        public static IDisposable TemporaryCopy(this FileInfo toCopy, out FileInfo copy)
        {
            PreCondition.AssertNotNull(toCopy, "toCopy");

            // Each copy gets its own GUID-named folder under the TEMP directory, so copies of
            // files with the same name do not collide.
            DirectoryInfo dir = new DirectoryInfo(Path.Combine(Environment.GetEnvironmentVariable("TEMP"), Guid.NewGuid().ToString()));
            if (!dir.Exists) dir.Create();
            String tempFileName = Path.Combine(dir.FullName, toCopy.Name);

            toCopy.CopyTo(tempFileName, true);
            // The copy is made writable even when the source was read-only.
            copy = new FileInfo(tempFileName) { IsReadOnly = false };
            return new TempFileCopy(copy);
        }

        [System.Diagnostics.DebuggerStepThrough()]
        public static bool IsFileLocked(this FileInfo file)
        {
            try
            {
                // Opening with FileShare.None throws IOException while another handle is open,
                // which is read as locked; other exception types propagate.
                using (file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }

        private class TempFileCopy : IDisposable
        {
            private readonly FileInfo _toDispose;

            internal TempFileCopy(FileInfo toDispose)
            {
                this._toDispose = toDispose;
            }

            void IDisposable.Dispose()
            {
                if (this._toDispose != null)
                {
                    this._toDispose.Refresh();
                    // Deletes the whole per-copy folder recursively, not only the file; Refresh
                    // updates the cached state first.
                    if (this._toDispose.Directory.Exists) this._toDispose.Directory.Delete(true);
                }
            }
        }
    }
}
