using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// The game an entity plays in (the one its process plays).
    /// </summary>
    public static class EntityGameExtensions
    {
        extension(Entity<Sim> entity)
        {
            public Game Game => new Game(entity.SystemOwner as EntityProcess<Sim, SimCreationPayload>);
        }

        extension(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            public Game Game => new Game(entityProcess);
        }
    }
}
