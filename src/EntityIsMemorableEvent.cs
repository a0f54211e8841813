/*
 * Carries an entity together with a flag saying whether it is memorable, as a pooled external
 * event. GetEvent takes an instance from Pool<EntityIsMemorableEvent> and fills both values. Clone
 * copies them into a second pooled instance. OnEventReleased puts them back to Entity<Sim>.None
 * and false, so a reused instance starts blank.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    public sealed class EntityIsMemorableEvent : ExternalEvent<EntityIsMemorableEvent>
    {
        private Entity<Sim> mEntity;

        private bool mMemorable;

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

        public bool Memorable
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this.mMemorable;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set
            {
                this.mMemorable = value;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override EntityIsMemorableEvent Clone()
        {
            // The copy comes from the same pool and gets the fields written directly, so it holds
            // the same entity value but is a separate event instance.
            EntityIsMemorableEvent pob = Pool<EntityIsMemorableEvent>.Reserve();
            pob.mEntity = this.mEntity;
            pob.mMemorable = this.mMemorable;
            return pob;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static EntityIsMemorableEvent GetEvent(Entity<Sim> entity, bool Memorable)
        {
            EntityIsMemorableEvent pob = Pool<EntityIsMemorableEvent>.Reserve();
            pob.Entity = entity;
            // The right-hand Memorable is the parameter, which shadows the property; the left side
            // sets the property on the pooled instance.
            pob.Memorable = Memorable;
            return pob;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Reset to the empty entity and false, so a reused instance never carries the previous
            // event's values.
            this.Entity = Entity<Sim>.None;
            this.Memorable = false;
        }
    }
}
