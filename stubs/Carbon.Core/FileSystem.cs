// Stands in for the absent engine: the host's file system (ModuleCore<T>.Instance.FileSystem), where a
// session keeps what it persists (UTF-8 text files; the folder is made on the first write).
using System.IO;

namespace Carbon.Core
{
    public sealed class FileSystem
    {
        // The folder of the files a player's sessions keep between runs; the host may name another.
        public static string PersistentDataPath { get; set; } = System.IO.Path.Combine(System.AppContext.BaseDirectory, "PersistentData");

        public void WriteString(Path<HostPathSystem> path, string text, bool overwrite)
        {
            string folder = System.IO.Path.GetDirectoryName(path.Value);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            if (overwrite || !System.IO.File.Exists(path.Value))
            {
                System.IO.File.WriteAllText(path.Value, text);
            }
        }

        // The file's text, or null when there is no such file.
        public string ReadString(Path<HostPathSystem> path)
        {
            return System.IO.File.Exists(path.Value) ? System.IO.File.ReadAllText(path.Value) : null;
        }
    }
}
