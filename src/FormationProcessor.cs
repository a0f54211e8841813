using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Arranges a group ordered to one point around it: the members of an activation group whose
    /// ability uses entity spacing keep their places relative to one another at the destination
    /// (Formation.Arrange), apart from one another. It runs before the move orders are taken up,
    /// and moves each member's order to its place in the formation.
    /// </summary>
    public sealed class FormationProcessor : SimProcessorBase
    {
        static readonly Name sActivationGroupsToArrangeLabel = new Name(typeof(FormationProcessor), nameof(mActivationGroupsToArrange));

        /// <summary>
        /// The space a member keeps to its neighbours besides its shape.
        /// </summary>
        static readonly Real kMemberSpacing = Real.One / 4;

        readonly Collection<Circle> mCircleScratchpad = new Collection<Circle>();
        readonly Collection<Entity<Sim>> mEntityScratchpad = new Collection<Entity<Sim>>();
        readonly Collection<OffsetFromDestination> mOffsetScratchpad = new Collection<OffsetFromDestination>();
    
        readonly BBIHashSet<ID<IAbilityOrderID>> mFormationAbilityOrderIDs = new BBIHashSet<ID<IAbilityOrderID>>();

        Dictionary<Entity<Sim>, Target<Sim>> mActivationGroupsToArrange;

        readonly Collection<Entity<Sim>> mArrangedGroups = new Collection<Entity<Sim>>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FormationProcessor()
            : base(SimProfilerCategory.Movement, nameof(FormationProcessor))
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // These need to be the same size to be able to pair checksums
            mOffsetScratchpad.EnsureCapacity(AbilityOrderBase.kMaxEntitiesPerAbilityOrder);
            mCircleScratchpad.EnsureCapacity(AbilityOrderBase.kMaxEntitiesPerAbilityOrder);

            entityProcess.AddHandler<AbilityOrderTransitionEvent>(AbilityOrderTransitionEventHandler);
            entityProcess.AddHandler<AbilityOrderReleasedEvent>(AbilityOrderReleasedEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mActivationGroupsToArrange = null;

            mOffsetScratchpad.Clear();
            mCircleScratchpad.Clear();

            entityProcess.RemoveHandler<AbilityOrderTransitionEvent>(AbilityOrderTransitionEventHandler);
            entityProcess.RemoveHandler<AbilityOrderReleasedEvent>(AbilityOrderReleasedEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            if (mActivationGroupsToArrange == null)
                return;

            mArrangedGroups.Clear();
            foreach (var keyValuePair in mActivationGroupsToArrange)
            {
                var squadEntity = keyValuePair.Key;
                var squadTarget = keyValuePair.Value;

                // The members are those of the group that hold their move order now, in the
                // entity system's order.
                mEntityScratchpad.Clear();
                mCircleScratchpad.Clear();
                mOffsetScratchpad.Clear();
                foreach (var attachedEntity in entityProcess.EntitySystem.Query().HasAll<MoveOrderPayload>())
                {
                    if (IsFormationMember(attachedEntity, squadEntity) && attachedEntity.HasComponent<PositionComponent>())
                    {
                        mEntityScratchpad.Add(attachedEntity);
                        mCircleScratchpad.Add(new Circle(PositionComponent.GetPosition2(attachedEntity), MoverHelper.GetRadius(attachedEntity) + kMemberSpacing));
                    }
                }

                // The group waits until its members' move orders are given; it is arranged once.
                if (mEntityScratchpad.Count == 0)
                    continue;
                mArrangedGroups.Add(squadEntity);

                // Formations apply to two or more entities.
                if (mEntityScratchpad.Count < 2)
                    continue;

                Vector2 destination = squadTarget.GetValidatedTargetPosition2();
                Formation.Arrange(mCircleScratchpad, destination);

                // Each member's order goes to its place in the formation.
                for (int i = 0; i < mEntityScratchpad.Count; ++i)
                {
                    var attachedUnit = mEntityScratchpad[i];
                    var offsetPosition = mCircleScratchpad[i].Center;
                    mOffsetScratchpad.Add(new OffsetFromDestination(attachedUnit, offsetPosition - destination));
                    attachedUnit.GetComponent<MoveOrderPayload>().MovementOrderLocation = offsetPosition;
                }

                consistencyRecord.AddElement(sActivationGroupsToArrangeLabel, mOffsetScratchpad.Count);
            }

            for (int i = 0; i < mArrangedGroups.Count; ++i)
            {
                mActivationGroupsToArrange.Remove(mArrangedGroups[i]);
            }
        }

        /// <summary>
        /// A member runs a formation order of the group as its current order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IsFormationMember(Entity<Sim> entity, Entity<Sim> squadEntity)
        {
            AbilityOrdersComponent abilityOrders = entity.GetComponent<AbilityOrdersComponent>();
            if (abilityOrders == null || abilityOrders.ActiveOrderStack.Count == 0)
                return false;

            AbilityOrder abilityOrder = abilityOrders.ActiveOrderStack[abilityOrders.ActiveOrderStack.Count - 1];
            return abilityOrder.ActivationGroupOwner == squadEntity && mFormationAbilityOrderIDs.Contains(abilityOrder.AbilityOrderID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void AbilityOrderTransitionEventHandler(AbilityOrderTransitionEvent ev)
        {
            switch (ev.ToState)
            {
                // An order of an ability that keeps its entities apart, given at a point, is a
                // formation order.
                case AbilityOrderStatus.Queued:
                    if (ev.Ability != null && ev.Ability.UseEntitySpacing && ev.Target.TargetIsValid && !ev.Target.UseTargetEntity)
                    {
                        mFormationAbilityOrderIDs.Add(ev.AbilityOrderID);
                    }
                    break;

                // Once it starts, its group is arranged at the target.
                case AbilityOrderStatus.Started:
                    if (mFormationAbilityOrderIDs.Contains(ev.AbilityOrderID))
                    {
                        if (mActivationGroupsToArrange == null)
                            mActivationGroupsToArrange = new Dictionary<Entity<Sim>, Target<Sim>>();
                        mActivationGroupsToArrange[ev.ActivationGroupOwner] = ev.Target;
                    }
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void AbilityOrderReleasedEventHandler(AbilityOrderReleasedEvent ev)
        {
            // A released order is no formation order any more; with none left, no group waits.
            if (mFormationAbilityOrderIDs.Contains(ev.AbilityOrderID))
            {
                mFormationAbilityOrderIDs.Remove(ev.AbilityOrderID);
                if (mFormationAbilityOrderIDs.Count == 0 && mActivationGroupsToArrange != null)
                    mActivationGroupsToArrange.Clear();
            }
        }
    }
}
