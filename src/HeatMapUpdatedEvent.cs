/*
 * An external event that carries a heat map entity and its influence map, held in one shared
 * instance created by the static constructor. GetEvent overwrites that instance's fields and
 * returns it, Clone returns the same object, and release clears both fields, so every holder sees
 * the latest values.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics;
using Carbon.Core.Pooling;
using Carbon.Core.Utils;
using Carbon.Simulation.Analytics;
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public sealed class HeatMapUpdatedEvent : ExternalEvent<HeatMapUpdatedEvent>
    {
        #region HeatMapUpdatedEvent
        public Entity<Sim> HeatMap { get; private set; }
        public InfluenceMap<Real> InfluenceMap { get; protected set; }

        #endregion
        [MethodImpl(MethodImplOptions.NoInlining)]
        static HeatMapUpdatedEvent()
        {
            Instance = new HeatMapUpdatedEvent();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override HeatMapUpdatedEvent Clone()
        {
            return this;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HeatMapUpdatedEvent GetEvent(Entity<Sim> entity, InfluenceMap<Real> influenceMap)
        {
            // Nothing is reserved here; every call reuses and refills the same object.
            HeatMapUpdatedEvent theEvent = Instance;
            theEvent.HeatMap = entity;
            theEvent.InfluenceMap = influenceMap;

            return theEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            HeatMap = null;
            InfluenceMap = null;
        }
    }
}
