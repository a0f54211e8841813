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

        // Opens or creates for writing from the start, without truncating.
        public static Stream OpenWrite(string path) => System.IO.File.OpenWrite(path);

        // UTF-8 text; with share another process may read and write the file meanwhile.
        public static StreamReader OpenText(string path, bool share) =>
            new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, share ? FileShare.ReadWrite : FileShare.Read));

        // Creates or empties the file for UTF-8 text; with share another process may read it meanwhile.
        public static StreamWriter CreateText(string path, bool share) =>
            new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, share ? FileShare.Read : FileShare.None));
    }
}
