// Stands in for the absent engine: a sound clip asset, which only the host plays.
namespace Carbon.Audio
{
    public sealed class AudioClip
    {
    }
}
