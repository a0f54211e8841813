/*
 * Checks whether a replay can be loaded by reading only the first string in the file and parsing
 * it as a JSON ReplayHeader. The result is Success when the header's build name matches the
 * running build and VersionSuccess when it does not. MapError replaces either result when the
 * header's level is not among the given level metadata. A JSON parse failure yields FileError;
 * other exceptions, such as from opening the file, are not caught here.
 */
using Carbon.Core;
using Carbon.Core.Diagnostics;
using Carbon.Core.IO;
using Carbon.Core.IO.Streams;
using Carbon.Core.Pipeline;
using LitJson;
using System;

namespace Carbon.Simulation
{
    public static class ReplayHelper
    {
        public static LoadReplayFileState CheckReplayFile(string filePath, LevelMetadataInfo[] levelMetadatas)
        {
            try
            {
                using (System.IO.Stream fileStream = File.OpenRead(filePath, false))
                {
                    BinaryStreamReader reader = new BinaryStreamReader(fileStream, false);
                    String jsonString = reader.ReadString();

                    var headerObject = JsonMapper.ToObject(ReflectionTypeHelpers.GetType<ReplayHeader>.kType, jsonString);
                    ReplayHeader header = (ReplayHeader)headerObject;

                    // Example: a header from another build whose level is known returns
                    // VersionSuccess.
                    var returnState = header.BuildName.Equals(CarbonProduct.BuildName) ? LoadReplayFileState.Success : LoadReplayFileState.VersionSuccess;
                    bool hasLevel = false;
                    foreach (LevelMetadataInfo levelInfo in levelMetadatas)
                    {
                        if (levelInfo.ID.Equals(header.LevelToLoad))
                        {
                            hasLevel = true;
                            break;
                        }
                    }

                    // The map check overrides the version result, so a missing level reports
                    // MapError even when the build matches.
                    if (!hasLevel)
                    {
                        returnState = LoadReplayFileState.MapError;
                    }
                    
                    return returnState;
                }
            }
            catch (JsonException)
            {
                return LoadReplayFileState.FileError;
            }
        }
    }
}
