// Stands in for the absent engine: the engine's object IDs; a session's end resets their counter (nothing here hands them out).
namespace Carbon.Core
{
    public static class ComputeObject
    {
        public static void ResetObjectID()
        {
        }
    }
}
