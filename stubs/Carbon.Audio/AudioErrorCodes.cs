// Stands in for the absent engine: the codes the audio reports its errors with.
namespace Carbon.Audio
{
    public enum AudioErrorCodes
    {
        NotFound,
        NotAlive
    }
}
