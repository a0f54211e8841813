// Stands in for the absent engine: file access on the local disk.
using System.IO;

namespace Carbon.Core.IO
{
    public static class File
    {
        public static bool Exists(string path) => System.IO.File.Exists(path);

        // Opens for reading; with shareWrite another process may keep writing the file.
        public static Stream OpenRead(string path, bool shareWrite) =>
            new FileStream(path, FileMode.Open, FileAccess.Read, shareWrite ? FileShare.ReadWrite : FileShare.Read);
    }
}
