using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pipeline;
using Carbon.Core.Processes;
using Carbon.Jobs;

namespace Carbon.Simulation
{
    public sealed class PowerGridProviderProcessor : SimProcessorBase
    {
        static readonly Name sNoOpName = new Name(nameof(PowerGridProviderProcessor));
        EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(
            EntityProcess<Sim, SimCreationPayload> entityProcess,
            IConsistencyRecord consistencyRecord)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;
            
            // Only entities whose debug name is "Command Center" pass this filter, and only their
            // Created stage is handled.
            entityProcess.Entities.OnEntityEvent((e) =>
            {
                return e.DebugName.Name == "Command Center";
            }, sNoOpName, NotifyEventEntityType.EntityType,
            (e, ev) =>
            {
                if(ev.LifetimeStage == Core.Events.EntityLifetimeStage.Created)
                    EntityLifetimeStageEventHandler(ev.AsEvent<EntityLifetimeStageEvent<Sim>>());
            }
            );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            // Matching goes by exact debug name; "Command Tower" passes this check, but only a
            // command center is registered below.
            var isCommandCenter = ev.Entity.DebugName.Name == "Command Center";
            var isCommandTower = ev.Entity.DebugName.Name == "Command Tower";
            if (isCommandCenter == false && isCommandTower == false)
                return;

            var ownerCommander = mEntityProcess.Entities.UnwrapCommander(ev.Entity);
            // An entity without a valid owning commander is ignored.
            if (ownerCommander.IsValid == false)
                return;

            var owningPlayer = ownerCommander.OwningPlayer;

            if (isCommandCenter)
            {
                // The owner must be set before the occupied cells are registered under that
                // commander and the power grid is updated.
                ev.Entity.SetOwningIndependentEntity(ownerCommander);
                owningPlayer.Components.GetEntity<GridComponentCollection>().AddMultipleIndependentEntities(
                    mEntityProcess.Entities,
                    ownerCommander,
                    ev.Entity.GetOccupiedCells(),
                    ev.Entity);
                ownerCommander.UpdatePowerGrid();
                ownerCommander.GetMountedUnitCarrier().IndicateAsCommandCenterUnitCarrier();
            }
        }
    }
}
