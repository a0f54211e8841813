// Stands in for the absent engine: the lens a level's gameplay camera uses; only the host sees it.
namespace Carbon.Core.Data
{
    public enum CameraLensType
    {
        Drz30
    }
}
