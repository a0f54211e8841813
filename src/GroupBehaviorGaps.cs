using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The frame's consistency check: the attributes of entities that changed, by kind, each with
    /// the attributes as they stood (the group behaviour moves members between its aggro and
    /// strafe lists on a change of their unit attributes).
    /// </summary>
    public sealed class ConsistencyCheckEvent<TEntity> : SynchronousEvent<ConsistencyCheckEvent<TEntity>> where TEntity : EntityType
    {
        public readonly ConsistencyCheckContext SimContext = new ConsistencyCheckContext();

        public ConsistencyCheckEvent()
        {
        }
    }

    public sealed class ConsistencyCheckContext
    {
        public readonly AttributesMapper AttributesMapper = new AttributesMapper();
    }

    /// <summary>
    /// The changed attributes of a check, a collection per kind of attributes.
    /// </summary>
    public sealed class AttributesMapper
    {
        private readonly Dictionary<Type, object> mChanged = new Dictionary<Type, object>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DidChangeAttributesCollection<TAttributes> GetDidChangedAttributesCollection<TAttributes>()
        {
            if (!mChanged.TryGetValue(typeof(TAttributes), out object collection))
            {
                mChanged[typeof(TAttributes)] = collection = new DidChangeAttributesCollection<TAttributes>();
            }
            return (DidChangeAttributesCollection<TAttributes>)collection;
        }
    }

    /// <summary>
    /// The entities whose attributes of a kind changed, each with the attributes as they stood.
    /// </summary>
    public sealed class DidChangeAttributesCollection<TAttributes>
    {
        private readonly Collection<Entity<Sim>> mEntities = new Collection<Entity<Sim>>();
        private readonly Collection<TAttributes> mSnapshots = new Collection<TAttributes>();

        public int NumAttributes => mEntities.Count;

        public Entity<Sim> EntityAt(int index) => mEntities[index];

        public TAttributes SnapshotAt(int index) => mSnapshots[index];

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(Entity<Sim> entity, TAttributes snapshot)
        {
            mEntities.Add(entity);
            mSnapshots.Add(snapshot);
        }
    }

    /// <summary>
    /// A unit's attributes as the group behaviour reads them: whether it may take part in its
    /// group's orders.
    /// </summary>
    public sealed class UnitComponentAttributes
    {
        public bool? CanActivateGroupOrdersFeature;
    }

    /// <summary>
    /// The kinds of attributes an ability order changes on its caster: its automatic attack, or an
    /// ability it activated.
    /// </summary>
    public sealed class AutoAttackAttributes
    {
    }

    public sealed class ActivatedAbilityAttributes
    {
    }

    /// <summary>
    /// The kinds of attributes that changed on an entity (told when the change is made) and those
    /// registered for the frame's consistency check.
    /// </summary>
    public sealed class AttributeChangesComponent
    {
        public readonly Collection<Type> Changed = new Collection<Type>();
        public readonly Collection<Type> Registered = new Collection<Type>();
    }

    /// <summary>
    /// A move order the group behaviour gives a unit: to its target point, with where its
    /// commander stood when the order was queued.
    /// </summary>
    public sealed class MovementOrder
    {
        public readonly Vector3 TargetPoint;
        public readonly ReferenceBox<Vector2> Origin;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MovementOrder(Vector3 targetPoint, ReferenceBox<Vector2> origin)
        {
            TargetPoint = targetPoint;
            Origin = origin;
        }
    }

    /// <summary>
    /// A move order that keeps to a group: the position of another member it follows the path of,
    /// when it has one.
    /// </summary>
    public sealed class GuidedPathfindingOrderComponent
    {
        public bool HasReferencePosition;
        public Vector2 ReferencePosition;
    }

    /// <summary>
    /// What the group behaviour does with a unit: records changes of its attributes, and gives it
    /// move orders.
    /// </summary>
    public static class GroupBehaviorEntityExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OnAttributesChanged<TAttributes>(this Entity<Sim> entity, EventBase cause)
        {
            Collection<Type> changed = entity.GetOrAdd<AttributeChangesComponent>().Changed;
            if (!changed.Contains(typeof(TAttributes)))
            {
                changed.Add(typeof(TAttributes));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterChangedAttributesForConsistencyCheck<TAttributes>(this Entity<Sim> entity, EventBase cause)
        {
            Collection<Type> registered = entity.GetOrAdd<AttributeChangesComponent>().Registered;
            if (!registered.Contains(typeof(TAttributes)))
            {
                registered.Add(typeof(TAttributes));
            }
        }

        /// <summary>
        /// The unit's current move order (and its guidance) is dropped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearCurrentOrder(this Entity<Sim> entity)
        {
            entity.Remove<MovementOrder>();
            entity.Remove<GuidedPathfindingOrderComponent>();
        }

        /// <summary>
        /// The unit takes the order: its move ability is ordered at the order's point (in place of
        /// its orders), and the unit keeps the order; the unit is returned as the order's holder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Entity<Sim> AssignOrder(this Entity<Sim> entity, MovementOrder order)
        {
            entity.Remove<MovementOrder>();
            entity.AddComponent(order);
            AbilityAttributes move = AIGroupService.FindAbilityOfType(entity, AbilityType.Move);
            if (move != null)
            {
                Entity<Sim> commander = entity.TryGetComponent(out CommanderOwnership<Sim> ownership) ? ownership.CommanderEntity : entity;
                entity.SendEvent(EnqueueAbilityOrderEvent.GetEvent(commander, move, entity, Target<Sim>.Create(order.TargetPoint), OrderQueueOption.ClearAndEnqueue));
            }
            return entity;
        }

        /// <summary>
        /// The order's holder takes the component (in place of one it had).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddToGroup<TComponent, TGroup>(this Entity<Sim> entity, TComponent component) where TComponent : class
        {
            entity.Remove<TComponent>();
            entity.AddComponent(component);
        }
    }
}
