/*
 * These events carry three kinds of change for AI groups: a membership change tagged Created or
 * Destroyed, a change to one of a group's abilities, and a group's behaviour tree being installed.
 * Each factory takes an instance from the base class's parameterless GetEvent, copies its
 * arguments in unchanged and returns it. OnEventReleased puts entity properties back to
 * Entity<Sim>.Invalid and reference properties to null, so nothing from one use carries into the
 * next. These factories take Entity<Sim> directly, so unlike the membership events no type test is
 * made.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.BehaviourTree;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A member joined (Created) or left (Destroyed) an AI group.
    /// </summary>
    public sealed class AIGroupMemberEvent : SynchronousEvent<AIGroupMemberEvent>
    {
        /// <summary>
        /// Type is reset to default on release, which is the first member, Created. A released
        /// instance therefore reads as Created.
        /// </summary>
        public enum EventType
        {
            Created,
            Destroyed,
        }

        public EventType Type { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public Entity<Sim> AIGroup { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public Entity<Sim> Member { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AIGroupMemberEvent GetEvent(EventType type, Entity<Sim> aiGroup, Entity<Sim> member)
        {
            // The parameterless GetEvent belongs to the base class and supplies the instance; this
            // overload only fills it in.
            AIGroupMemberEvent ev = GetEvent();
            ev.Type = type;
            ev.AIGroup = aiGroup;
            ev.Member = member;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Type = default;
            // Invalid rather than default is the cleared value for both entity slots.
            AIGroup = Entity<Sim>.Invalid;
            Member = Entity<Sim>.Invalid;
        }
    }

    /// <summary>
    /// An ability of an AI group changed: the group service dispatches it to the group's members.
    /// </summary>
    public sealed class AIGroupAbilityEvent : SynchronousEvent<AIGroupAbilityEvent>
    {
        public enum EventType
        {
            /// <summary>
            /// This is the only member, so the default Type of a released instance also equals it.
            /// </summary>
            DispatchFromProcessor,
        }

        public EventType Type { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public Entity<Sim> AIGroup { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public AbilityAttributes Ability { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AIGroupAbilityEvent GetEvent(EventType type, Entity<Sim> aiGroup, AbilityAttributes ability)
        {
            AIGroupAbilityEvent ev = GetEvent();
            ev.Type = type;
            ev.AIGroup = aiGroup;
            // The event keeps the ability reference only until release, when it is set to null.
            ev.Ability = ability;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Type = default;
            AIGroup = Entity<Sim>.Invalid;
            Ability = null;
        }
    }

    /// <summary>
    /// An AI group's tree was installed; the tree it ran before is given.
    /// </summary>
    public sealed class AIGroupBehaviourTreeInstalledEvent : SynchronousEvent<AIGroupBehaviourTreeInstalledEvent>
    {
        public Entity<Sim> AIGroup { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// This holds the tree the group ran before the install, not the one just installed.
        /// </summary>
        public AIBehaviourTreeAttributes PreviousBehaviourTree { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AIGroupBehaviourTreeInstalledEvent GetEvent(Entity<Sim> aiGroup, AIBehaviourTreeAttributes previousBehaviourTree)
        {
            AIGroupBehaviourTreeInstalledEvent ev = GetEvent();
            ev.AIGroup = aiGroup;
            ev.PreviousBehaviourTree = previousBehaviourTree;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            AIGroup = Entity<Sim>.Invalid;
            PreviousBehaviourTree = null;
        }
    }
}
