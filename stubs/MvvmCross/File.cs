// Stand-in for the MvvmCross 3 File plugin (Cirrious.MvvmCross.Plugins.File): a file store over the real file system.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Cirrious.MvvmCross.Plugins.File
{
    public interface IMvxFileStore
    {
        string PathCombine(string items0, string items1);
        void EnsureFolderExists(string folderPath);
        bool TryReadBinaryFile(string path, out byte[] contents);
        bool Exists(string path);
        bool TryReadTextFile(string path, out string contents);
        void WriteFile(string path, string contents);
        void WriteFile(string path, IEnumerable<byte> contents);
        void DeleteFile(string path);
        void DeleteFolder(string folderPath, bool recursive);
    }

    // Absolute paths are used as they are; relative ones are relative to the current directory when it was made.
    public class MvxFileStore : IMvxFileStore
    {
        private readonly string _basePath = Environment.CurrentDirectory;

        public string PathCombine(string items0, string items1)
        {
            return Path.Combine(items0, items1);
        }

        public void EnsureFolderExists(string folderPath)
        {
            Directory.CreateDirectory(FullPath(folderPath));
        }

        public bool TryReadBinaryFile(string path, out byte[] contents)
        {
            contents = null;
            try
            {
                contents = System.IO.File.ReadAllBytes(FullPath(path));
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

        public bool Exists(string path)
        {
            return System.IO.File.Exists(FullPath(path));
        }

        public bool TryReadTextFile(string path, out string contents)
        {
            byte[] bytes;
            contents = null;
            if (!TryReadBinaryFile(path, out bytes))
            {
                return false;
            }
            using (var reader = new StreamReader(new MemoryStream(bytes)))
            {
                contents = reader.ReadToEnd();
            }
            return true;
        }

        public void WriteFile(string path, string contents)
        {
            var fullPath = EnsureParentExists(path);
            System.IO.File.WriteAllText(fullPath, contents);
        }

        public void WriteFile(string path, IEnumerable<byte> contents)
        {
            var fullPath = EnsureParentExists(path);
            System.IO.File.WriteAllBytes(fullPath, contents as byte[] ?? contents.ToArray());
        }

        public void DeleteFile(string path)
        {
            var fullPath = FullPath(path);
            if (System.IO.File.Exists(fullPath))
            {
                System.IO.File.Delete(fullPath);
            }
        }

        public void DeleteFolder(string folderPath, bool recursive)
        {
            var fullPath = FullPath(folderPath);
            if (Directory.Exists(fullPath))
            {
                Directory.Delete(fullPath, recursive);
            }
        }

        private string FullPath(string path)
        {
            return Path.Combine(_basePath, path);
        }

        private string EnsureParentExists(string path)
        {
            var fullPath = FullPath(path);
            var folder = Path.GetDirectoryName(fullPath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return fullPath;
        }
    }
}
