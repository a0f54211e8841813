/*
 * Holds one observer's sight change: the entity, its sight rect before and after the change, and
 * the commander whose sight it feeds.
 */
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public struct ObserverUpdate
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ObserverUpdate(Entity<Sim> entity, Rect previousSightRect, Rect currentSightRect, Entity<Sim> commander)
        {
            Entity = entity;
            PreviousSightRect = previousSightRect;
            CurrentSightRect = currentSightRect;
            Commander = commander;
        }

        public Entity<Sim> Entity;
        public Rect PreviousSightRect;
        public Rect CurrentSightRect;
        public Entity<Sim> Commander;
    }
}
