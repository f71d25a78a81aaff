// Stand-in for Java.IO.File (java.io.File as Xamarin binds it): a path name whose operations hand on to System.IO.
using System;
using System.IO;
using System.Linq;

namespace Java.IO
{
    public class File
    {
        public File(string pathname)
        {
            Path = pathname ?? throw new ArgumentNullException(nameof(pathname));
        }

        public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child)) { }

        /// <summary>The path as it was given.</summary>
        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        /// <summary>Creates the directory and any missing parents; false if it already existed or could not be made.</summary>
        public bool Mkdirs()
        {
            if (Exists()) return false;
            try { Directory.CreateDirectory(Path); return true; }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        /// <summary>Deletes a file or an empty directory; false if there was nothing to delete or it could not be deleted.</summary>
        public bool Delete()
        {
            try
            {
                if (System.IO.File.Exists(Path)) { System.IO.File.Delete(Path); return true; }
                if (Directory.Exists(Path)) { Directory.Delete(Path); return true; }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            return false;
        }

        /// <summary>Creates an empty file; false if it already exists. Throws IOException when its directory is missing.</summary>
        public bool CreateNewFile()
        {
            try { using (new FileStream(Path, FileMode.CreateNew)) { } return true; }
            catch (IOException) when (Exists()) { return false; }
        }

        /// <summary>The entries of this directory, or null when it is not a directory.</summary>
        public File[] ListFiles() =>
            Directory.Exists(Path) ? Directory.EnumerateFileSystemEntries(Path).Select(p => new File(p)).ToArray() : null;

        /// <summary>Milliseconds since 1970-01-01 UTC of the last write, or 0 when it does not exist.</summary>
        public long LastModified() =>
            Exists() ? new DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(Path)).ToUnixTimeMilliseconds() : 0;
    }
}
