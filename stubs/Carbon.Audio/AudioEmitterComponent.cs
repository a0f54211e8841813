// Stands in for the absent engine: an entity's sound emitter, which hands its clips to the host's audio; the stand-in plays none.
using Carbon.Core.Data.References;

namespace Carbon.Audio
{
    public sealed class AudioEmitterComponent
    {
        public void Play(DataReference<AudioClip> clip, float volume, float pitch)
        {
        }
    }
}
