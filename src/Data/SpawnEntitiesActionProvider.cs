/*
 * Attribute data for an action that spawns entities. Its settings are declared through
 * PropertyMetadata with a name, a category and a description each, and the provider builds the
 * action on request. CreateAction hands the provider itself to SpawnEntitiesAction, so the action
 * is built from this object's settings.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// An action provider for the action that spawns entities around a position of the action.
    /// </summary>
    [AttributeType]
    public sealed class SpawnEntitiesActionProvider : ActionProviderBase
    {
        [PropertyMetadata(true, "Spawn Position", "Action Settings", "Which position of the action the entities spawn around.")]
        public ActionPositionSelection SpawnPosition { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Each entry describes one entity to spawn.
        /// </summary>
        [PropertyMetadata(true, "Spawn Payloads", "Action Settings", "The entities to spawn, one payload each.")]
        public EntityMakerPayload<SimCreationPayload>[] SpawnPayloads { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Placements pair with SpawnPayloads by index, according to both descriptions, so a change
        /// to the order or length of one array calls for the same change in the other.
        /// </summary>
        [PropertyMetadata(true, "Spawn Placements", "Action Settings", "Where each entity spawns from the spawn position, one placement per payload.")]
        public SpawnPlacement[] SpawnPlacements { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [PropertyMetadata(true, "Spawned Lifetime", "Action Settings", "Whether the spawned entities live on their own or with the action.")]
        public SpawnedEntitiesLifetime SpawnedLifetimeBehaviour { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// According to its description, this applies to entities that are bound to the action,
        /// which depends on SpawnedLifetimeBehaviour.
        /// </summary>
        [PropertyMetadata(true, "Bound Entities Remove Method", "Action Settings", "How entities bound to the action are removed when it ends or is undone.")]
        public DespawnMethod BoundEntitiesRemoveMethod { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [PropertyMetadata(true, "Find Open Path", "Action Settings", "Moves each spawn to the nearest open cell of its pathfinding grid.")]
        public bool FindOpenPath { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            // Every call builds a new action, and each action refers to this provider.
            return new SpawnEntitiesAction(this);
        }
    }
}
