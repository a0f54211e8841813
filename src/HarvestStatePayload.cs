/*
 * Bundles everything a harvest state needs for one tick: the harvester, its component, the frame
 * time, and callbacks for moving, unloading, reporting trigger events and changing the harvester's
 * current node. States call these callbacks instead of reaching the processor that owns them. The
 * fields are readonly, but Component is a reference type, so a state that changes its fields
 * through a copy of the payload changes the one shared component.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public struct HarvestStatePayload
    {
        public readonly Entity<Sim> Harvester;
        /// <summary>
        /// HarvesterComponent and ResourceNode are both read from this one field, so ResourceNode
        /// reflects the component's current node at the moment it is read.
        /// </summary>
        public readonly HarvesterSimComponent Component;
        public readonly Real DeltaTime;
        /// <summary>
        /// This callback takes the payload itself and a destination entity.
        /// </summary>
        public readonly Action<HarvestStatePayload, Entity<Sim>> SetToMoveAction;
        public readonly Action<Entity<Sim>> UnloadHarvesterFromNodeAction;
        public readonly Action<Entity<Sim>, Carbon.Simulation.Data.HarvesterTriggerEventID,
            Carbon.Simulation.Data.InventoryAttributes> TriggerEventResponse;
        public readonly Action<Entity<Sim>, Entity<Sim>> UpdateHarvesterCurrentNodeAction;

        /// <summary>
        /// The harvester's component, the one the payload carries.
        /// </summary>
        public HarvesterSimComponent HarvesterComponent => Component;

        /// <summary>
        /// The resource node the harvester works now.
        /// </summary>
        public Entity<Sim> ResourceNode => Component.CurrentResourceNode;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HarvestStatePayload(
            Entity<Sim> harvester,
            HarvesterSimComponent harvesterComponent,
            Real deltaTime,
            Action<HarvestStatePayload, Entity<Sim>> setToMoveAction,
            Action<Entity<Sim>> unloadHarvesterFromNodeAction,
            Action<Entity<Sim>, Carbon.Simulation.Data.HarvesterTriggerEventID,
                Carbon.Simulation.Data.InventoryAttributes> triggerEventResponse,
            Action<Entity<Sim>, Entity<Sim>> updateHarvesterCurrentNodeAction)
        {
            Harvester = harvester;
            Component = harvesterComponent;
            DeltaTime = deltaTime;
            SetToMoveAction = setToMoveAction;
            UnloadHarvesterFromNodeAction = unloadHarvesterFromNodeAction;
            TriggerEventResponse = triggerEventResponse;
            UpdateHarvesterCurrentNodeAction = updateHarvesterCurrentNodeAction;
        }
    }
}
