// Stands in for the absent engine: marker components for live entities (every new entity carries Alive) and dead ones.
namespace Carbon.Core.Entities
{
    public sealed class Alive
    {
        public static readonly Alive Instance = new Alive();
    }

    public sealed class Dead
    {
    }
}
