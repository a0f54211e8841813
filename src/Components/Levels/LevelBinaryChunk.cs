/*
 * Collects the binary data of several level layers into one growing byte buffer. It writes that
 * buffer either as a plain file or as an entry inside an existing zip package. Callers append each
 * layer's bytes with AppendDataChunk and keep the returned address and length, which are byte
 * offsets into LevelBinaryData. LevelBinaryAddr stays equal to the buffer length as long as only
 * AppendDataChunk and Clear change them. GetInstance returns one shared instance built by the
 * private constructor, which leaves DataPath unset. The public constructor builds a separate
 * instance tied to a file path, and WriteBinary writes to that path.
 */
using System;
using System.IO;
using System.IO.Compression;
using Carbon.Core;
using Carbon.Core.Pipeline;
using Carbon.Core.IO;
using Carbon.Core.Resources;
using System.Linq;
using System.Threading;

namespace Carbon.Simulation.Components.Levels
{
    /// <summary>
    /// A Kind of Level Binary Block buffer, instead of saving binary data 
    /// seperately for each layer, use this class to interact with Level 
    /// binary data block buffer.
    /// </summary>
    public class LevelBinaryChunk
    {
        /// <summary>
        /// Shared instance, created on the first GetInstance call. ReleaseInstance or the finalizer
        /// sets it back to null.
        /// </summary>
        private static LevelBinaryChunk SingletonInstance = null;
        /// <summary>
        /// Next free offset in LevelBinaryData, which is the address the next appended chunk
        /// receives.
        /// </summary>
        public int LevelBinaryAddr;
        public byte[] LevelBinaryData;
        public string DataPath;
        public string BinaryFileName;

        /// <summary>
        /// Builds a standalone buffer bound to a target file, starting empty at offset zero. This
        /// object is never the one GetInstance returns.
        /// </summary>
        public LevelBinaryChunk(string binaryPath)
        {
            LevelBinaryAddr = 0;
            LevelBinaryData = Array.Empty<byte>();
            DataPath = binaryPath;
        }

        /// <summary>
        /// Creates the shared instance through the private constructor on the first call, so its
        /// DataPath is null until assigned. Later calls return the same object until
        /// ReleaseInstance clears it.
        /// </summary>
        public static LevelBinaryChunk GetInstance()
        {
            if (SingletonInstance == null)
            {
                SingletonInstance = new LevelBinaryChunk();
            }
            return SingletonInstance;
        }

        private LevelBinaryChunk()
        {
            LevelBinaryAddr = 0;
            LevelBinaryData = Array.Empty<byte>();
        }

        /// <summary>
        /// Resets to an empty buffer so the next append gets address 0. DataPath is kept, so the
        /// same instance can be refilled and written again.
        /// </summary>
        public void Clear()
        {
            LevelBinaryAddr = 0;
            LevelBinaryData = Array.Empty<byte>();
        }

        /// <summary>
        /// The finalizer clears the static field only when it still refers to the instance
        /// being collected.
        /// </summary>
        ~LevelBinaryChunk()
        {
            // The compare-and-swap stops the finalizer of an older, released instance from wiping
            // a newer instance that GetInstance created after ReleaseInstance.
            Interlocked.CompareExchange(ref SingletonInstance, null, this);
        }

        /// <summary>
        /// Only drops the static reference, so the next GetInstance builds a new, empty instance.
        /// Code that still holds the old object keeps using it.
        /// </summary>
        public static void ReleaseInstance()
        {
            if (SingletonInstance != null)
            {
                SingletonInstance = null;
            }
        }

        // array append at the end directly
        public void AppendDataChunk(byte[] byteData, out int DataAddress, out int DataLength)
        {
            // Builds a new array with the old bytes followed by byteData and replaces the buffer
            // with it. An empty byteData returns length 0 at the current address and leaves the
            // offset unchanged.
            LevelBinaryData = LevelBinaryData.Concat(byteData).ToArray();

            // Example: append 100 bytes, then 40. The second call returns address 100 and length
            // 40, and the offset moves to 140.
            DataAddress = LevelBinaryAddr;
            DataLength = byteData.Length;

            LevelBinaryAddr += DataLength;
        }

        public void WriteBinary()
        {
            // Writes the buffer to DataPath exactly as it is. SaveCompressBinary copies the bytes
            // into the file with no compression step.
            LevelDataCompressor.SaveCompressBinary(DataPath, LevelBinaryData);
        }

        /// <summary>
        /// Takes one of two paths. If packageFileName exists under binaryPath, the buffer replaces
        /// the zip entry named binaryFileName inside that package. Otherwise the buffer goes to
        /// DataPath as a plain file. chunkDataPath is only passed to OpenFileForEdit; the write
        /// itself uses DataPath.
        /// </summary>
        public void AddOrReplacePackageBinaryData(string packageFileName, Path<HostPathSystem> binaryPath, string binaryFileName, IFileOps fileOps)
        {
            var localDataPath = binaryPath.Combine(packageFileName);
            var chunkDataPath = binaryPath.Combine(binaryFileName);

            if (Carbon.Core.IO.File.Exists(localDataPath.Value))
            {
                // An empty buffer leaves the package untouched, so an existing entry with this
                // name stays as it was.
                if(LevelBinaryData.Length != 0)
                {
                    fileOps.OpenFileForEdit(localDataPath);
                    using (var fileStream = new FileStream(localDataPath.Value, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Update))
                        {
                            // Deleting any existing entry first keeps one entry under this name,
                            // because ZipArchive.CreateEntry would otherwise add a second entry
                            // with the same name.
                            archive.GetEntry(binaryFileName)?.Delete();

                            using (var entryStream = archive.CreateEntry(binaryFileName, CompressionLevel.Optimal).Open())
                            {
                                using (var binaryWriter = new BinaryWriter(entryStream))
                                {
                                    // BinaryWriter.Write(byte[]) writes the raw bytes with no
                                    // length prefix, so the entry holds exactly the buffer
                                    // contents.
                                    binaryWriter.Write(LevelBinaryData);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // With no package present, the whole buffer is written as a standalone file
                // through WriteBinary.
                fileOps.OpenFileForEdit(chunkDataPath);
                WriteBinary();
            }
        }
    }
}
