// Stands in for the absent engine: the host's metadata of recorded speech; the stand-in knows no recording.
using Carbon.Core;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Audio
{
    public class ExternalAudioSourcesMetadataService
    {
        public bool TryGetValue(LocStringID id, out ExternalAudioSourceMetadata metadata)
        {
            metadata = default;
            return false;
        }
    }

    public struct ExternalAudioSourceMetadata
    {
        public Real LengthInSec;
    }
}
