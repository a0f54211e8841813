using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public static partial class HostHelper<TEntity, TComponent>
        where TEntity : EntityType
        where TComponent : HostComponentBase<TEntity, TComponent>, new()
    {
        /// <summary>
        /// Places the occupant, records it, attaches the garrison component, then announces the
        /// state change. Listeners therefore see a fully registered occupant.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LoadOccupantIntoHost(Entity<TEntity> occupantEntity, Entity<TEntity> hostEntity,
            HostComponentBase<TEntity, TComponent> hostComponent, IOccupantAttributes occupantAttributes)
        {
            // Occupants that can move start as Loading, and those without Movement are Attached at
            // once.
            var newState = OccupantState.Loading;
            var occupantEntityAsSim = occupantEntity.As<Sim>();
            var movement = occupantEntityAsSim.Get<Movement>();
            if (movement != null)
            {
                var hex = hostComponent.Attributes.EnterHexOffset;
                // possible for host attributes/HexOffset to be invalid (when hosting a building for example), and if
                // that's the case, always attempt to load at the host's origin
                if (OffsetCoord.IsValid(hex))
                {
                    var hostGridPosition = hostEntity.Get<Grid>().Position;
                    // Turns the host-relative offset into world grid space. Example: host at
                    // (10,4) and offset origin at grid (1,1) give a base of (9,3), to which the
                    // offset is added.
                    var gridOrigin = hostGridPosition - GridCoord.CalculateFrom(OffsetCoord.kOrigin);
                    hex += gridOrigin;
                }
                else
                {
                    hex = hostEntity.Get<Grid>().Position;
                }
                movement.TryInsertAtGridPosition(hex, Orientation.Heading.North);
            }
            else
            {
                newState = OccupantState.Attached;
            }
            hostComponent.Occupants.Add(occupantEntity);

            AttachGarrisonComponent(occupantEntityAsSim, newState);

            SendOccupantStateChangedEvent(hostEntity, occupantEntity, newState, occupantAttributes.ModuleLoadingActionSuid);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UnloadOccupantFromHost(Entity<TEntity> occupantEntity,
            HostComponentBase<TEntity, TComponent> hostComponent)
        {
            // The occupant is removed before placement, so slot counts seen during the state
            // change already exclude it.
            hostComponent.Occupants.Remove(occupantEntity);

            var occupantEntityAsSim = occupantEntity.As<Sim>();
            var movement = occupantEntityAsSim.Get<Movement>();
            if (movement != null)
            {
                var hex = hostComponent.Attributes.ExitHexOffset;
                if (OffsetCoord.IsValid(hex))
                {
                    // Convert the offset coord to grid space
                    var gridOrigin = GridCoord.kOrigin - GridCoord.CalculateFrom(OffsetCoord.kOrigin);
                    hex += gridOrigin;
                    movement.TryInsertAtGridPosition(hex, Orientation.Heading.North);
                }
                else
                {
                    movement.TryInsertAtGridPosition(GridCoord.kOrigin, Orientation.Heading.North);
                }
            }

            DetachGarrisonComponent(occupantEntityAsSim);
            // Unloading always reports Idle with a default provider Suid.
            SendOccupantStateChangedEvent(hostComponent.Owner.As<Sim>(), occupantEntity, OccupantState.Idle, default(Suid));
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
                size += occupant.Get<OccupantComponent>().Attributes.HostSize;
            }
            return size;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CanOccupantEnterHost(Entity<TEntity> occupant, IOccupantAttributes occupantAttributes, HostComponentBase<TEntity, TComponent> hostComponent)
        {
            // check to make sure we're not full
            var occupantSize = occupantAttributes.HostSize;
            // Example: 6 taken plus size 3 against capacity 8 gives 9, so the occupant is refused.
            if (GetHostSlotsTaken(hostComponent) + occupantSize > hostComponent.Attributes.Capacity)
            {
                return false;
            }

            // A second check that also counts pending load requests and free attachment slots.
            if (!HostSimHelper.WillHostHaveSpaceForOccupant(hostComponent.Owner.As<Sim>(), occupantAttributes))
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
                var occupantSize = occupantAttributes.HostSize;
                if (GetSlotsTakenIncludingLoadRequests(hostComponent) + occupantSize <= hostComponent.Attributes.Capacity)
                {
                    var enteringAttachments = entity.Get<Attachments>()?.GetContainer(AttachmentSize.Unsized);
                    // A host without Attachments, or without an unsized container, does not limit
                    // entry. Otherwise at least one matching slot must remain.
                    return enteringAttachments == null || enteringAttachments.GetSlotsRemainingFor(occupantAttributes.OccupyingAttachmentSourceSuids) != 0;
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
                return GetSlotsTakenIncludingLoadRequests(hostComponent) >= hostComponent.Attributes.Capacity;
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
                slotsTaken += loadRequest.OccupantAttributes.HostSize;
            }
            return slotsTaken;
        }
    }
}
