using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// <para>
    /// This Event is broadcast by the <see cref="JumpProcessor"/> when a <see cref="EntityType.Simulatable"/>
    /// is Jumping and has returned safely back to the ground with no colliisons or landings and
    /// the Jump is officially concluded regardless of whether there are more chained obstructions.
    /// </para>
    /// </summary>
    public sealed class JumpCompletedEvent : ExternalEvent<JumpCompletedEvent>
    {
        // The entity that is jumping.
        private Entity<Sim> mJumpingEntity;
        /// <summary>
        /// The Jumping entity.
        /// </summary>
        public Entity<Sim> JumpingEntity { get => mJumpingEntity; private set => mJumpingEntity = value; }

        /// <summary>
        /// One expected entry, matching the single jumping-entity field.
        /// </summary>
        static JumpCompletedEvent() => Expect(1);

        /// <summary>
        /// Generates a copy of this object.
        /// NOTE:
        /// Inheritance is used here and will be used for all flat external events.
        /// Unfortunately, flat events like this may not provide the most safe way
        /// to generate copies of themselves, mainly because not all members of a flat event
        /// can assume that it is copyable. In such cases, another option is to simply introduce
        /// getters that do not return a copy, which is also fine as long as it is documented
        /// that no external handlers are to modify the object in any way.
        /// </summary>
        /// <returns>A copy of this event.</returns>
        public override JumpCompletedEvent Clone() =>
            JumpCompletedEvent.GetEvent(this.JumpingEntity);

        /// <summary>
        /// Delivers an instance of an <see cref="JumpCompletedEvent"/>.
        /// </summary>
        /// <param name="jumpingEntity">The jumping entity.</param>
        public static JumpCompletedEvent GetEvent(Entity<Sim> jumpingEntity)
        {
            // The jumping entity's name is read here, so it must be non-null.
            var r = GetInstanceWithIdentifier("JumpCompletedEvent on " + jumpingEntity.Name);

            r.JumpingEntity = jumpingEntity;

            return r;
        }

        /// <summary>
        /// Handles release duties for this event once it is released back to the pool.
        /// </summary>
        protected override void OnEventReleased()
        {
            // Drop the entity reference on release so the pool holds no stale entity.
            this.mJumpingEntity = default(Entity<Sim>);
        }
    }
}
