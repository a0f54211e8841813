/*
 * Three event types describe changes to an AI group's membership: a member joins, a member leaves,
 * or the group loses its last member. Each type gets an instance from its base class's
 * parameterless GetEvent and fills its properties through a generic factory. OnEventReleased
 * clears those properties again, so a released instance holds no group or member. The factories
 * accept entities of any entity type but keep only values that are Entity<Sim>, and any other
 * value becomes the default.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// A member joined an AI group (Removed: it left; the flag tells a member that left the game
    /// rather than the group).
    /// </summary>
    public sealed class GroupMemberAddedEvent : SynchronousEvent<GroupMemberAddedEvent>
    {
        public Entity<Sim> AIGroup { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public Entity<Sim> Member { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public bool External { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GroupMemberAddedEvent GetEvent<TEntity>(Entity<TEntity> aiGroup, Entity<TEntity> member, bool external) where TEntity : EntityType
        {
            GroupMemberAddedEvent ev = GetEvent();
            // The pattern match succeeds only when the argument really is an Entity<Sim>, for
            // instance when TEntity is Sim. Otherwise the property gets default instead of the
            // call failing.
            ev.AIGroup = aiGroup is Entity<Sim> group ? group : default;
            ev.Member = member is Entity<Sim> joined ? joined : default;
            ev.External = external;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Resetting all three properties keeps a released instance from reporting the previous
            // group, member or flag.
            AIGroup = default;
            Member = default;
            External = false;
        }
    }

    /// <summary>
    /// This has the same shape and lifecycle as GroupMemberAddedEvent, but it reports a member that
    /// left instead of one that joined.
    /// </summary>
    public sealed class GroupMemberRemovedEvent : SynchronousEvent<GroupMemberRemovedEvent>
    {
        public Entity<Sim> AIGroup { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public Entity<Sim> Member { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// The member left the game (it was deleted outside the group).
        /// </summary>
        public bool External { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GroupMemberRemovedEvent GetEvent<TEntity>(Entity<TEntity> aiGroup, Entity<TEntity> member, bool external) where TEntity : EntityType
        {
            GroupMemberRemovedEvent ev = GetEvent();
            ev.AIGroup = aiGroup is Entity<Sim> group ? group : default;
            // As in the added event, a member that is not an Entity<Sim> is stored as default.
            ev.Member = member is Entity<Sim> left ? left : default;
            ev.External = external;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            AIGroup = default;
            Member = default;
            External = false;
        }
    }

    /// <summary>
    /// An AI group lost its last member.
    /// </summary>
    public sealed class GroupDisbandedEvent : SynchronousEvent<GroupDisbandedEvent>
    {
        public Entity<Sim> AIGroup { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GroupDisbandedEvent GetEvent<TEntity>(Entity<TEntity> aiGroup) where TEntity : EntityType
        {
            GroupDisbandedEvent ev = GetEvent();
            // Only the group is reported because no member remains. A group that is not an
            // Entity<Sim> is stored as default.
            ev.AIGroup = aiGroup is Entity<Sim> group ? group : default;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            AIGroup = default;
        }
    }
}
