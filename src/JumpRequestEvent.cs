using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// <para>
    /// This Event is broadcast by the <see cref="JumpProcessor"/> when a <see cref="EntityType.Simulatable"/> wants to request a Jump.
    /// </para>
    /// </summary>
    public sealed class JumpRequestEvent : ExternalEvent<JumpRequestEvent>
    {
        // The entity that is jumping
        private Entity<Sim> mJumpingEntity;
        // The JumpActionProvider for the jump
        private JumpActionProvider mJumpActionProvider;
        // The target of the jump
        private Target<Sim> mJumpTarget;

        /// <summary>
        /// The Jumping entity.
        /// </summary>
        public Entity<Sim> JumpingEntity { get => mJumpingEntity; private set => mJumpingEntity = value; }
        /// <summary>
        /// The <see cref="JumpActionData"/> to be used for this jump.
        /// </summary>
        public JumpActionProvider JumpActionProvider { get => mJumpActionProvider; private set => mJumpActionProvider = value; }
        /// <summary>
        /// The initial <see cref="MapLocation"/> of where the jump to be initiated.
        /// </summary>
        public Target<Sim> JumpTarget { get => mJumpTarget; private set => mJumpTarget = value; }

        /// <summary>
        /// Three expected entries, one per field: entity, action provider and target.
        /// </summary>
        static JumpRequestEvent() => Expect(3);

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
        public override JumpRequestEvent Clone() =>
            JumpRequestEvent.GetEvent(this.JumpingEntity, this.JumpActionProvider, this.JumpTarget);

        /// <summary>
        /// Delivers an instance of an <see cref="JumpRequestEvent"/>.
        /// </summary>
        /// <param name="jumpingEntity">The jumping <see cref="Entity"/>.</param>
        /// <param name="jumpActionProvider">The <see cref="JumpActionProvider"/> to be provided for this jump.</param>
        /// <param name="jumpTarget">The jump target as a <see cref="Target{Sim}"/> container.</param>
        public static JumpRequestEvent GetEvent(Entity<Sim> jumpingEntity, JumpActionProvider jumpActionProvider, Target<Sim> jumpTarget)
        {
            // The jumping entity's name forms the identifier, so it must be non-null.
            var r = GetInstanceWithIdentifier("JumpRequestEvent on " + jumpingEntity.Name);

            // All three fields are set because pooled instances are reused.
            r.JumpingEntity = jumpingEntity;
            r.JumpActionProvider = jumpActionProvider;
            r.JumpTarget = jumpTarget;

            return r;
        }

        /// <summary>
        /// Handles release duties for this event once it is released back to the pool.
        /// </summary>
        protected override void OnEventReleased()
        {
            // Released instances drop the provider and target so no previous jump data survives
            // into the next request.
            this.mJumpingEntity = default(Entity<Sim>);
            this.mJumpActionProvider = default(JumpActionProvider);
            this.mJumpTarget = default(Target<Sim>);
        }
    }
}
