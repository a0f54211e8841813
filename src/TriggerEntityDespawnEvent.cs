/*
 * Names an entity to despawn, as a pooled synchronous event. GetEvent fills a pooled instance and
 * OnEventReleased returns it to Entity<Sim>.None. Unlike the external events beside it, it defines
 * no Clone.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    public sealed class TriggerEntityDespawnEvent : SynchronousEvent<TriggerEntityDespawnEvent>
    {
        private Entity<Sim> mEntityToDespawn;

        public Entity<Sim> EntityToDespawn
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this.mEntityToDespawn;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set
            {
                this.mEntityToDespawn = value;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static TriggerEntityDespawnEvent GetEvent(Entity<Sim> entityToDespawn)
        {
            // The instance comes from Pool<TriggerEntityDespawnEvent>; the entity is the only
            // value it carries.
            TriggerEntityDespawnEvent pob = Pool<TriggerEntityDespawnEvent>.Reserve();
            pob.EntityToDespawn = entityToDespawn;
            return pob;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Reset so a reused instance does not name the previously despawned entity.
            this.EntityToDespawn = Entity<Sim>.None;
        }
    }
}
