/*
 * Announces that an entity has gained its fog-of-war component, as a pooled external event holding
 * only that entity; FogOfWarInitializer broadcasts it right after adding the component. GetEvent
 * fills a pooled instance, Clone copies the entity into another pooled instance, and
 * OnEventReleased resets it.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    public sealed class FogOfWarComponentAttachedEvent : ExternalEvent<FogOfWarComponentAttachedEvent>
    {
        private Entity<Sim> mEntity;

        public Entity<Sim> Entity
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this.mEntity;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set
            {
                this.mEntity = value;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override FogOfWarComponentAttachedEvent Clone()
        {
            FogOfWarComponentAttachedEvent pob = Pool<FogOfWarComponentAttachedEvent>.Reserve();
            // The clone is a second pooled instance that holds the same entity value.
            pob.mEntity = this.mEntity;
            return pob;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static FogOfWarComponentAttachedEvent GetEvent(Entity<Sim> entity)
        {
            FogOfWarComponentAttachedEvent pob = Pool<FogOfWarComponentAttachedEvent>.Reserve();
            pob.Entity = entity;
            return pob;
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Back to Entity<Sim>.None, so a reused instance does not name the last entity.
            this.Entity = Entity<Sim>.None;
        }
    }
}
