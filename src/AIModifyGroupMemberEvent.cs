namespace Carbon.Simulation
{
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using Core.Entities;
    using Core.Events;
    using Core.ObjectManagement;
    using Core.ObjectManagement.Pooling;

    /// <summary>
    /// This event should be triggered when a member should be added or removed from an ai group.
    /// </summary>
    public sealed class AIModifyGroupMemberEvent<TEntity> : ExternalEvent<AIModifyGroupMemberEvent<TEntity>>
        where TEntity : EntityType
    {
        /// <summary>
        /// Each closed generic type keeps its own static pool, so events for different entity types
        /// never share instances.
        /// </summary>
        private static readonly IPool<AIModifyGroupMemberEvent<TEntity>> kPool = EventPools.For<AIModifyGroupMemberEvent<TEntity>>();

        /// <summary>
        /// Gets the <see cref="Entity{T}" /> of the group member.
        /// </summary>
        public Entity<TEntity> GroupMemberEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Gets the <see cref="Entity{T}" /> of the ai group entity.
        /// </summary>
        public Entity<TEntity> AIGroupEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Gets the <see cref="GroupModification" /> type.
        /// </summary>
        public GroupModification Modification { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Creates an instance of the <see cref="AIModifyGroupMemberEvent{TEntity}" /> class.
        /// </summary>
        /// <param name="groupMember">The group member to add or remove.</param>
        /// <param name="aiGroup">The group to add or remove the member from.</param>
        /// <param name="modification">The <see cref="GroupModification" /> type.</param>
        /// <returns>An instance of a <see cref="AIModifyGroupMemberEvent{TEntity}" />.</returns>
        /// <summary>
        /// The change as the tactical and infrastructure processors give it: added to or removed
        /// from its group, or its group's defaults given or taken back.
        /// </summary>
        public enum ModificationType
        {
            Add,
            Remove,
            AddDefaults,
            RemoveDefaults,
        }

        /// <summary>
        /// A change of the member's group (the group is the one the event is sent to).
        /// </summary>
        public AIModifyGroupMemberEvent()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AIModifyGroupMemberEvent(Entity<TEntity> groupMember, ModificationType type)
        {
            GroupMemberEntity = groupMember;
            Modification = type == ModificationType.Remove || type == ModificationType.RemoveDefaults ? GroupModification.Remove : GroupModification.Add;
            Type = type;
            IsAlive = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AIModifyGroupMemberEvent(Entity<TEntity> tag, Entity<TEntity> entity, ModificationType type)
            : this(entity, type)
        {
            AIGroupEntity = tag;
        }

        public ModificationType Type { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// The entity the change is about on the group side (the group, whose commander leads it).
        /// </summary>
        public Entity<TEntity> Tag => AIGroupEntity;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AIModifyGroupMemberEvent<TEntity> GetEvent(Entity<TEntity> groupMember, Entity<TEntity> aiGroup, GroupModification modification)
        {
            // Both entities must be valid; the assertions only run in debug builds, so release
            // builds accept invalid entities silently.
            Debug.Assert(groupMember.IsValid, "groupMember should be a valid entity.");
            Debug.Assert(aiGroup.IsValid, "aiGroup should be a valid entity.");

            var instance = kPool.GetObject();
            instance.GroupMemberEntity = groupMember;
            instance.AIGroupEntity = aiGroup;
            // Modification says whether the member is added or removed; it is stored as given
            // without checking against the group's state.
            instance.Modification = modification;
            instance.IsAlive = true;
            return instance;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override AIModifyGroupMemberEvent<TEntity> Clone()
        {
            // The clone copies all three values into a new pooled instance, so the original can be
            // released independently.
            return GetEvent(GroupMemberEntity, AIGroupEntity, Modification);
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            GroupMemberEntity = Entity<TEntity>.kNull;
            AIGroupEntity = Entity<TEntity>.kNull;
            // CreateGroup is the reset value for a pooled instance, so a reader seeing it cannot
            // tell a real request from a cleared one.
            Modification = GroupModification.CreateGroup;
            // The instance goes back only after every field is reset, so the next GetEvent never
            // sees old member or group data.
            kPool.PutObject(this);
        }
    }
}
