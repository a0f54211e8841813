using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Components;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Lifetime;
using Carbon.Core.Numerics;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class ResourceNodeTypeUpdatedEvent : ExternalEvent<ResourceNodeTypeUpdatedEvent>
    {
        #region Attributes

        public Entity<Sim> Harvester         { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public InventoryAttributes ResourceNodeType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        #endregion

        #region Setup

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ResourceNodeTypeUpdatedEvent GetEvent(Entity<Sim> harvester, InventoryAttributes resourceNodeType)
        {
            ResourceNodeTypeUpdatedEvent retEvent = Reserve();
            
            retEvent.Harvester = harvester;
            retEvent.ResourceNodeType = resourceNodeType;

            return retEvent;
        }
    #if !(UNITY_EDITOR || UNITY_STANDALONE || UNITY_WEBGL) || UNITY_EDITOR
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased() { } // Release hands the event back to its pool.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ResourceNodeTypeUpdatedEvent Clone() => GetEvent(Harvester, ResourceNodeType);
    #endif
        
        #endregion
    }

    public sealed class StopHarvestCycleEvent : SynchronousEvent<StopHarvestCycleEvent>
    {
        #region Attributes

        public Entity<Sim> HarvesterEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        #endregion

        #region Setup

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static StopHarvestCycleEvent GetEvent(Entity<Sim> harvester)
        {
            StopHarvestCycleEvent retEvent = Reserve();
            retEvent.HarvesterEntity = harvester;

            return retEvent;
        }
        
    #if !(UNITY_EDITOR || UNITY_STANDALONE || UNITY_WEBGL) || UNITY_EDITOR
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased() { } // Release hands the event back to its pool.
    #endif
        #endregion
    }

    public sealed class DropOffComponentAttachedEvent : SynchronousEvent<DropOffComponentAttachedEvent>, IComponentAttachedEvent<Sim>
    {
        #region Attributes

        public Entity<Sim> AttachedToEntity             { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        
        #endregion

        #region Setup

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DropOffComponentAttachedEvent GetEvent(Entity<Sim> entity)
        {
            DropOffComponentAttachedEvent retEvent = Reserve();

            retEvent.AttachedToEntity = entity; ;

            return retEvent;
        }
        #if !(UNITY_EDITOR || UNITY_STANDALONE || UNITY_WEBGL) || UNITY_EDITOR
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased() { } // Release hands the event back to its pool.
        #endif

        #endregion
    }
}
