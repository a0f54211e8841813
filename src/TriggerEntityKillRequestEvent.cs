 /*
  * Pooled synchronous event requesting that an entity be killed, naming the victim, the entity
  * credited with the kill and that entity's commander. GetEvent reserves an instance and sets all
  * three values, and because the setters are private, GetEvent is the only way to fill them from
  * outside.
  */
 using Carbon.Core;
 using Carbon.Core.Entities;
 using Carbon.Core.Events;
 using Carbon.Core.Pipeline;
 using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class TriggerEntityKillRequestEvent : SynchronousEvent<TriggerEntityKillRequestEvent>
    {
        public Entity<Sim> EntityToKill { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// The killing entity is the <see cref="Entity{Sim}"/> that killed the <see cref="EntityToKill"/>.
        /// </summary>
        public Entity<Sim> KillingEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Passed in by the caller rather than derived here; GetEvent stores whatever value it is
        /// given.
        /// </summary>
        public Entity<Sim> KillingEntityCommander { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TriggerEntityKillRequestEvent GetEvent(Entity<Sim> entityToKill, Entity<Sim> killingEntity, Entity<Sim> killingEntityCommander)
        {
            TriggerEntityKillRequestEvent triggerEntityKillRequestEvent = SynchronousEvent<TriggerEntityKillRequestEvent>.Reserve();
            triggerEntityKillRequestEvent.EntityToKill = entityToKill;
            triggerEntityKillRequestEvent.KillingEntity = killingEntity;
            triggerEntityKillRequestEvent.KillingEntityCommander = killingEntityCommander;
            return triggerEntityKillRequestEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            EntityToKill = default;
        }
    }
}
