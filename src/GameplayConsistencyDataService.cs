using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Asks for detailed gameplay consistency data: while this service is registered in the static
    /// service scope (directly or through an applied context), a ReentrantHierarchyConsistencyRecord
    /// gathers its sections and elements; without it the record gathers nothing.
    /// </summary>
    public sealed class GameplayConsistencyDataService
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GameplayConsistencyDataService()
        {
        }
    }
}
