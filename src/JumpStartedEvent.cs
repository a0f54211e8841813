using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// <para>
    /// This Event is broadcast by the <see cref="JumpProcessor"/> when a <see cref="EntityType.Simulatable"/>
    /// has had its Jump Request approved and starts its Jump (its wind-up comes first).
    /// </para>
    /// </summary>
    public sealed class JumpStartedEvent : ExternalEvent<JumpStartedEvent>
    {
        // The entity that is jumping.
        private Entity<Sim> mJumpingEntity;
        /// <summary>
        /// The Jumping entity.
        /// </summary>
        public Entity<Sim> JumpingEntity { get => mJumpingEntity; private set => mJumpingEntity = value; }

        static JumpStartedEvent() => Expect(1);

        /// <summary>
        /// Generates a copy of this object.
        /// </summary>
        public override JumpStartedEvent Clone() =>
            JumpStartedEvent.GetEvent(this.JumpingEntity);

        /// <summary>
        /// Delivers an instance of an <see cref="JumpStartedEvent"/>.
        /// </summary>
        /// <param name="jumpingEntity">The jumping entity.</param>
        public static JumpStartedEvent GetEvent(Entity<Sim> jumpingEntity)
        {
            var r = GetInstanceWithIdentifier("JumpStartedEvent on " + jumpingEntity.Name);

            r.JumpingEntity = jumpingEntity;

            return r;
        }

        /// <summary>
        /// Handles release duties for this event once it is released back to the pool.
        /// </summary>
        protected override void OnEventReleased()
        {
            this.mJumpingEntity = default(Entity<Sim>);
        }
    }
}
