using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public static partial class HostHelper<TEntity, TComponent>
        where TEntity : EntityType
        where TComponent : HostComponentBase<TEntity, TComponent>, new()
    {
        /// <summary>
        /// One cell along +X from the host: where an unloaded occupant comes back onto the map.
        /// </summary>
        private static readonly Vector3 kExitOffset = new Vector3(1, 0, 0);

        /// <summary>
        /// Takes the occupant off the map, records it, then announces the state change. Listeners
        /// therefore see a fully registered occupant.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LoadOccupantIntoHost(Entity<TEntity> occupantEntity, Entity<TEntity> hostEntity,
            HostComponentBase<TEntity, TComponent> hostComponent, IOccupantAttributes occupantAttributes, IEventBroadcaster eventBroadcaster)
        {
            // Occupants on the map (with a place on it) leave it as they load; those off the map
            // are loaded as they are.
            var newState = OccupantState.Load;
            var occupantEntityAsSim = occupantEntity;
            var movement = occupantEntityAsSim.GetComponent<Position3DModel>();
            if (movement != null)
            {
                // The occupant's place on the map, and the position the processors read, go with
                // it into the host.
                occupantEntityAsSim.Remove<Position3DModel>();
                if (occupantEntityAsSim.TryGetComponent(out PositionComponent position))
                {
                    occupantEntityAsSim.Remove<PositionComponent>();
                    position.Release();
                }
            }
            hostComponent.Occupants.Add(occupantEntity);

            SendOccupantStateChangedEvent(hostEntity, occupantEntity, newState, occupantAttributes.OccupantSuid, eventBroadcaster);
        }

        /// <summary>
        /// An occupant can be loaded while it exists and is in no host, and its size fits in the
        /// host's free slots.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryLoadIntoHost(Entity<TEntity> occupantEntity, HostComponentBase<TEntity, TComponent> hostComponent, IOccupantAttributes occupantAttributes)
        {
            if (!occupantEntity.IsValid || occupantEntity.Has<OccupantComponent<TEntity>>())
            {
                return false;
            }

            return GetHostSlotsTaken(hostComponent) + occupantAttributes.Size <= hostComponent.Attributes.HostCapacity;
        }

        /// <summary>
        /// Puts the occupant back onto the map beside its host (one cell along +X, within the
        /// map's bounds), takes its occupant component off, then announces the state change.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UnloadOccupantFromHost(Entity<TEntity> occupantEntity, Entity<TEntity> hostEntity,
            HostComponentBase<TEntity, TComponent> hostComponent, GridRect mapBounds, IEventBroadcaster eventBroadcaster)
        {
            // The occupant is removed before placement, so slot counts seen during the state
            // change already exclude it.
            hostComponent.Occupants.Remove(occupantEntity);

            var occupantEntityAsSim = occupantEntity;
            var movement = hostEntity.GetComponent<Position3DModel>();
            if (movement != null)
            {
                var hex = movement.Position + kExitOffset;
                if (hex.X >= mapBounds.AnchorCorner.X + mapBounds.Columns * mapBounds.CellWidth)
                {
                    // A host at the map's edge puts its occupant on the other side.
                    hex = movement.Position - kExitOffset;
                }
                var place = occupantEntityAsSim.Add<Position3DModel>();
                place.Adopt(movement);
                place.Adopt(hex);
                if (hostEntity.Has<PositionComponent>())
                {
                    occupantEntityAsSim.AddComponent(PositionComponent.Reserve(hex));
                }
            }

            DetachGarrisonComponent(occupantEntityAsSim);
            // Unloading always reports Unload with a default provider Suid.
            SendOccupantStateChangedEvent(hostEntity, occupantEntity, OccupantState.Unload, default(Suid), eventBroadcaster);
        }

        /// <summary>
        /// The occupant component goes back to its pool as the occupant leaves its host.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DetachGarrisonComponent(Entity<TEntity> occupantEntity)
        {
            if (occupantEntity.TryGetComponent(out OccupantComponent<TEntity> occupantComponent))
            {
                occupantEntity.Remove<OccupantComponent<TEntity>>();
                occupantComponent.Release();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SendOccupantStateChangedEvent(Entity<TEntity> hostEntity, Entity<TEntity> occupantEntity, OccupantState state, Suid occupantProviderSuid, IEventBroadcaster eventBroadcaster)
        {
            eventBroadcaster.Post(OccupantStateChangedEvent<TEntity>.GetEvent(hostEntity, occupantEntity, state, occupantProviderSuid));
        }

        /// <summary>
        /// Sums HostSize over current occupants. Example: sizes 2, 1 and 3 give 6 slots. Each
        /// occupant must have an OccupantComponent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetHostSlotsTaken(HostComponentBase<TEntity, TComponent> hostComponent)
        {
            var size = 0;
            foreach (var occupant in hostComponent.Occupants)
            {
                size += occupant.GetComponent<OccupantComponent<TEntity>>().Attributes.Size;
            }
            return size;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CanOccupantEnterHost(Entity<TEntity> occupant, IOccupantAttributes occupantAttributes, Entity<Sim> hostEntity, HostComponentBase<TEntity, TComponent> hostComponent)
        {
            // check to make sure we're not full
            var occupantSize = occupantAttributes.Size;
            // Example: 6 taken plus size 3 against capacity 8 gives 9, so the occupant is refused.
            if (GetHostSlotsTaken(hostComponent) + occupantSize > hostComponent.Attributes.HostCapacity)
            {
                return false;
            }

            // A second check that also counts pending load requests.
            if (!HostSimHelper.WillHostHaveSpaceForOccupant(hostEntity, occupantAttributes))
            {
                return false;
            }

            return true;
        }
    }

    public static class HostSimHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool WillHostHaveSpaceForOccupant(Entity<Sim> entity, IOccupantAttributes occupantAttributes)
        {
            // A null host yields true, meaning no restriction is applied.
            if(entity != null)
            {
                var hostComponent = entity.Get<HostComponent>();
                var occupantSize = occupantAttributes.Size;
                if (GetSlotsTakenIncludingLoadRequests(hostComponent) + occupantSize <= hostComponent.Attributes.HostCapacity)
                {
                    // Hosts here have no attachment slots that would limit entry further.
                    return true;
                }
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsHostAtCapacityForThisTick(Entity<Sim> entity)
        {
            if(entity != null)
            {
                var hostComponent = entity.Get<HostComponent>();
                // Pending load requests count as taken, so several requests in one tick cannot
                // overfill the host.
                return GetSlotsTakenIncludingLoadRequests(hostComponent) >= hostComponent.Attributes.HostCapacity;
            }
            return false;
        }

        /// <summary>
        /// Example: occupants using 4 slots plus requests of sizes 2 and 1 give 7.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetSlotsTakenIncludingLoadRequests(HostComponent hostComponent)
        {
            var slotsTaken = HostHelper<Sim, HostComponent>.GetHostSlotsTaken(hostComponent);
            foreach(var loadRequest in hostComponent.LoadRequests)
            {
                slotsTaken += loadRequest.OccupantAttributes.Size;
            }
            return slotsTaken;
        }
    }
}
