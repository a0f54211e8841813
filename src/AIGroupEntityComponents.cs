using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The team an AI group counts as its own (friendly) or its enemy, by team number.
    /// </summary>
    public sealed class TargetTeamComponent
    {
        public int Team;
    }

    /// <summary>
    /// The entity of an influence map laid over the game: its anchor, its size and its picture for
    /// debug display.
    /// </summary>
    public sealed class SimInfluenceMapComponent
    {
        public Vector2 Position;
        public Vector2 Size;
        public object MapTexture;
    }

    /// <summary>
    /// The members of an AI group: the group component's member list, which this adds to and
    /// removes from.
    /// </summary>
    public sealed class AIGroupMembersComponent
    {
        private readonly Entity<Sim> mGroup;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AIGroupMembersComponent(Entity<Sim> group)
        {
            mGroup = group;
        }

        private Collection<Entity<Sim>> Members => mGroup.GetComponent<AIGroupComponent<Sim>>().Members;

        /// <summary>
        /// The new members join the group: each records the group it is in.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddGroupMember(Collection<Entity<Sim>> newMembers)
        {
            for (int i = 0; i < newMembers.Count; ++i)
            {
                Entity<Sim> member = newMembers[i];
                if (Members.Contains(member))
                {
                    continue;
                }
                Members.Add(member);
                AIGroupMemberComponent<Sim> memberComponent = member.GetComponent<AIGroupMemberComponent<Sim>>();
                if (memberComponent == null)
                {
                    memberComponent = member.AddComponent(new AIGroupMemberComponent<Sim>());
                }
                memberComponent.AIGroupEntity = mGroup;
                memberComponent.Self = member;
                memberComponent.LinkedGroup = mGroup;
                AIGroupCollectionComponent commanderGroups = mGroup.Parent.GetComponent<AIGroupCollectionComponent>();
                if (commanderGroups != null && !commanderGroups.Values.Contains(member))
                {
                    commanderGroups.Values.Add(member);
                }
            }
        }

        /// <summary>
        /// The member leaves the group; a member that is not in it is reported to the validator's
        /// event system as missing its group.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveGroupMember(Entity<Sim> member, SimRequirementValidator requirementValidator)
        {
            if (!Members.Remove(member))
            {
                requirementValidator?.SendEvent(AIGroupEvent.GetEvent(AIGroupEvent.EventType.MemberMissingParent, mGroup, member));
                return;
            }
            if (member.TryGetComponent(out AIGroupMemberComponent<Sim> memberComponent) && memberComponent.AIGroupEntity == mGroup)
            {
                memberComponent.AIGroupEntity = Entity<Sim>.Null;
                memberComponent.LinkedGroup = Entity<Sim>.Null;
            }
            mGroup.Parent.GetComponent<AIGroupCollectionComponent>()?.Values.Remove(member);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Collection<Entity<Sim>>.Enumerator GetMemberEnumerator()
        {
            return Members.GetEnumerator();
        }
    }

    /// <summary>
    /// Marks a group member whose group was merged into another.
    /// </summary>
    public sealed class AIGroupMerged
    {
    }

    /// <summary>
    /// How many group members share an ability's activation grid.
    /// </summary>
    public sealed class AbilityReferenceComponent
    {
        public int ReferenceCount;
    }

    /// <summary>
    /// The area abilities active in a group (or team), by ability id.
    /// </summary>
    public sealed class AreaOfEffectReferenceCountComponent
    {
        public readonly BufferedSortedCollection<uint, AIGroupAbilityActivationMap> Values = new BufferedSortedCollection<uint, AIGroupAbilityActivationMap>(map => map.Self == null ? 0u : map.Self.ID.ToUInt32());
    }

    /// <summary>
    /// A commander's AI group entities, each a group the commander's units can link to.
    /// </summary>
    public sealed class AIGroupCollectionComponent
    {
        public readonly Collection<Entity<Sim>> Values = new Collection<Entity<Sim>>();
    }

    /// <summary>
    /// Where a group was ordered to and how wide and high it may stand there.
    /// </summary>
    public sealed class AIGroupMergePlacementComponent
    {
        public Vector2 OrderPositions;
        public Real MaximumGroupWidth = 8;
        public Real MaximumGroupHeight = 8;
    }

    /// <summary>
    /// Whether a group takes in the members of groups linked to it.
    /// </summary>
    public sealed class AIGroupMergeComponent
    {
        public bool Enabled;
    }

    /// <summary>
    /// The point a group moves to.
    /// </summary>
    public sealed class AIMoveComponent
    {
        public Target<Sim> Target;
    }

    /// <summary>
    /// The target a group attacks, and how strongly it holds to it.
    /// </summary>
    public sealed class AIAttackComponent<TEntity> where TEntity : EntityType
    {
        public Target<TEntity> Target;
        public AIOrderPriority Priority;
    }

    /// <summary>
    /// An order's weight: a manual (scripted or player-like) order outweighs an automatic one.
    /// </summary>
    public enum AIOrderPriority
    {
        None = 0,
        Automatic,
        Manual,
    }

    /// <summary>
    /// The component ids of components an entity holds twice, one per role.
    /// </summary>
    public static class GeneratedComponents
    {
        public static readonly ComponentID<Sim, TargetTeamComponent> TargetTeamComponentFriendly = default;
        public static readonly ComponentID<Sim, TargetTeamComponent> TargetTeamComponentEnemy = default;
    }

    /// <summary>
    /// The game's fixed sizes for the AI: teams at most, the spacing of units in a group, and the
    /// offset from a drawn position to the simulation's cell corner.
    /// </summary>
    public static class EntityConstants
    {
        public const int MaxTeamCount = 6;
        public static readonly Real MinimumSizeBetweenUnits = Real.One;
        public static readonly Vector2 RenderToSimPositionOffset = new Vector2(Real.Half, Real.Half);
    }

    /// <summary>
    /// What a unit of a group is told: where to move, what to attack, where its group moves.
    /// </summary>
    public sealed class UnitController
    {
        public readonly TargetValue MoveTarget = new TargetValue();
        public readonly TargetValue AttackTarget = new TargetValue();
        public readonly TargetValue GroupMoveTarget = new TargetValue();

        public sealed class TargetValue
        {
            public Target<Sim> Value = Target<Sim>.None;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void UpdateValues(Target<Sim> target)
            {
                Value = target;
            }
        }
    }
}
