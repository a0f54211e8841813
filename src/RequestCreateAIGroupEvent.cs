namespace Carbon.Simulation
{
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using Core.Collections;
    using Core.Entities;
    using Core.Events;
    using Core.ObjectManagement;
    using Core.ObjectManagement.Pooling;
    using BehaviourTree;

    /// <summary>
    /// This event should be triggered when an AI group should be created.
    /// </summary>
    public sealed class RequestCreateAIGroupEvent : SynchronousEvent<RequestCreateAIGroupEvent>
    {
        /// <summary>
        /// Pooled synchronous event; unlike the other events here it has no Clone, so each request
        /// is a single instance.
        /// </summary>
        private static readonly IPool<RequestCreateAIGroupEvent> kPool = EventPools.For<RequestCreateAIGroupEvent>();

        /// <summary>
        /// The <see cref="Entity{T}" /> of the commander.
        /// </summary>
        public Entity<Sim> Commander;

        /// <summary>
        /// Gets a <see cref="Collection{T}" /> of <see cref="Entity{T}" /> that has been created.
        /// </summary>
        public Collection<Entity<Sim>> Members { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Gets the <see cref="AIBehaviourTreeAttributes" /> of the AI group.
        /// </summary>
        public AIBehaviourTreeAttributes BehaviourTreeAttributes { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Gets the group destination <see cref="Target{T}" />.
        /// </summary>
        public Target<Sim> Destination { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Gets the group target <see cref="Target{T}" />.
        /// </summary>
        public Target<Sim> Target { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Gets the <see cref="AIGroupType" />.
        /// </summary>
        public AIGroupType Type { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Makes an instance of the <see cref="RequestCreateAIGroupEvent" /> class.
        /// </summary>
        /// <param name="commander">The commander of the group.</param>
        /// <param name="members">The unit <see cref="Collection{T}" /> that will be the initial members.</param>
        /// <param name="behaviourTreeAttributes">The <see cref="AIBehaviourTreeAttributes" /> of the AI group.</param>
        /// <param name="destination">The group destination.</param>
        /// <param name="target">The group target.</param>
        /// <param name="type">The <see cref="AIGroupType" />.</param>
        /// <returns>An instance of the <see cref="RequestCreateAIGroupEvent" /> class.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static RequestCreateAIGroupEvent GetEvent(Entity<Sim> commander,
                                                         Collection<Entity<Sim>> members,
                                                         AIBehaviourTreeAttributes behaviourTreeAttributes,
                                                         Target<Sim> destination,
                                                         Target<Sim> target,
                                                         AIGroupType type)
        {
            Debug.Assert(commander.IsValid, "commander should be a valid entity.");
            Debug.Assert(members != null, "members cannot be null.");
            // The group needs at least one starting member; in debug builds an empty collection
            // fails here.
            Debug.Assert(members.NotEmpty(), "members cannot be empty.");
            Debug.Assert(behaviourTreeAttributes != null, "behaviourTreeAttributes cannot be null.");
            // Target and destination must both be valid even when the group type may not use both.
            Debug.Assert(target.TargetIsValid, "target cannot be null.");
            Debug.Assert(destination.TargetIsValid, "destination cannot be null.");

            var instance = kPool.GetObject();
            instance.Commander = commander;
            // The members collection is stored by reference; the caller must not reuse or clear it
            // while the event is alive.
            instance.Members = members;
            instance.BehaviourTreeAttributes = behaviourTreeAttributes;
            instance.Destination = destination;
            instance.Target = target;
            instance.Type = type;
            instance.IsAlive = true;
            return instance;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Commander = Entity<Sim>.kNull;
            // Dropping the collection reference on release keeps the pool from holding the
            // caller's members list.
            Members = null;
            BehaviourTreeAttributes = null;
            Destination = Target<Sim>.None;
            Target = Target<Sim>.None;
            // Type goes back to its enum default so a reused instance carries no group type from
            // its earlier request.
            Type = default(AIGroupType);
            kPool.PutObject(this);
        }
    }
}
