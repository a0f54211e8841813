using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Grid;
using Carbon.Physics;

namespace Carbon.Simulation
{
    /// <summary>
    /// Holds one member's index within a group together with the group's size. Both values are
    /// fixed once constructed.
    /// </summary>
    public struct GroupState
    {
        public readonly int MemberIndex;
        public readonly int Size;

        /// <summary>
        /// No group: a member index no group hands out.
        /// </summary>
        public static readonly GroupState Invalid = new GroupState(-1, 0);

        public GroupState(int memberIndex, int size)
        {
            this.MemberIndex = memberIndex;
            this.Size = size;
        }
    }

    /// <summary>
    /// Creates activation groups and keeps a group's outline: the point cloud of its members'
    /// ground positions and the convex hull around them.
    /// </summary>
    public static partial class ActivationGroupHelper
    {
        /// <summary>
        /// Returns true only when the entities already share an activation group, and they are then
        /// added to it. Otherwise the owner comes from the individual-group path and the result is
        /// false.
        /// </summary>
        public static bool CreateActivationGroup(Collection<Entity<Sim>> entities, EntitySystem<Sim> entitySystem,
            out Entity<Sim> activationGroupOwner)
        {
            ActivationGroupComponent activationGroup;
            // The owner out parameter is assigned inside the call, so it already holds the common
            // group owner when the check runs.
            if (PhysicsSystemHelper.GetActivationGroup(activationGroupOwner = GetCommonActivationGroup(entities), out activationGroup))
            {
                AddToActivationGroup(activationGroupOwner, entities);
                return true;
            }

            bool addedIndividualActivationGroupNodes;
            if (AddOrRetrieveIndividualActivationGroup(entities, entitySystem,
                out activationGroupOwner, out addedIndividualActivationGroupNodes))
                ProcessIndividualActivationGroups(entities, activationGroupOwner, addedIndividualActivationGroupNodes);

            return false;
        }

        /// <summary>
        /// The group entity all the entities belong to, or None when they belong to different
        /// groups or one of them to none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Entity<Sim> GetCommonActivationGroup(Collection<Entity<Sim>> entities)
        {
            Entity<Sim> commonGroup = Entity<Sim>.None;
            for (int i = 0; i < entities.Count; ++i)
            {
                if (!entities[i].TryGetComponent(out ActivationGroupOwnershipComponent ownership) || !ownership.GroupEntity.IsValid)
                {
                    return Entity<Sim>.None;
                }

                if (i == 0)
                {
                    commonGroup = ownership.GroupEntity;
                }
                else if (ownership.GroupEntity != commonGroup)
                {
                    return Entity<Sim>.None;
                }
            }

            return commonGroup;
        }

        /// <summary>
        /// Adds the entities that are not members yet to the group and points each at the group.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddToActivationGroup(Entity<Sim> activationGroupOwner, Collection<Entity<Sim>> entities)
        {
            var members = activationGroupOwner.GetComponent<ActivationGroupComponent>().Entities;
            for (int i = 0; i < entities.Count; ++i)
            {
                Entity<Sim> entity = entities[i];
                if (!members.Contains(entity))
                {
                    members.Add(entity);
                }

                if (entity.TryGetComponent(out ActivationGroupOwnershipComponent ownership))
                {
                    ownership.GroupEntity = activationGroupOwner;
                }
                else
                {
                    entity.AddComponent(ActivationGroupOwnershipComponent.Reserve(activationGroupOwner));
                }
            }
        }

        /// <summary>
        /// Creates a group entity of its own for the entities; the out flag tells that a new group
        /// was made, so its members still have to be moved in. No entities, no group.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool AddOrRetrieveIndividualActivationGroup(Collection<Entity<Sim>> entities, EntitySystem<Sim> entitySystem,
            out Entity<Sim> activationGroupOwner, out bool addedIndividualActivationGroupNodes)
        {
            if (entities.Count == 0)
            {
                activationGroupOwner = Entity<Sim>.None;
                addedIndividualActivationGroupNodes = false;
                return false;
            }

            activationGroupOwner = entitySystem.CreateEntity(nameof(ActivationGroupComponent));
            activationGroupOwner.AddComponent(ActivationGroupComponent.Reserve());
            addedIndividualActivationGroupNodes = true;
            return true;
        }

        /// <summary>
        /// Moves the entities out of the groups they were in and into the new group; the groups
        /// left with one member or none are dissolved by the activation group processor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ProcessIndividualActivationGroups(Collection<Entity<Sim>> entities, Entity<Sim> activationGroupOwner, bool addedIndividualActivationGroupNodes)
        {
            if (!addedIndividualActivationGroupNodes)
            {
                return;
            }

            for (int i = 0; i < entities.Count; ++i)
            {
                if (entities[i].TryGetComponent(out ActivationGroupOwnershipComponent ownership)
                    && PhysicsSystemHelper.GetActivationGroup(ownership.GroupEntity, out ActivationGroupComponent previousGroup))
                {
                    previousGroup.Entities.Remove(entities[i]);
                }
            }

            AddToActivationGroup(activationGroupOwner, entities);
        }

        private sealed class PointComparer : IComparer<Vector2>
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public int Compare(Vector2 a, Vector2 b)
            {
                int byX = a.X.CompareTo(b.X);
                return byX != 0 ? byX : a.Y.CompareTo(b.Y);
            }
        }

        private static readonly PointComparer sPointComparer = new PointComparer();

        /// <summary>
        /// Refills the point cloud with the X/Z positions of the group's members, in member order;
        /// the cloud is created on first use.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdatePointCloud(Entity<Sim> groupEntity, ref Collection<Vector2> pointCloud)
        {
            var members = groupEntity.GetComponent<ActivationGroupComponent>().Entities;

            if (pointCloud == null)
            {
                pointCloud = new Collection<Vector2>(members.Count);
            }

            pointCloud.Clear();
            for (int i = 0; i < members.Count; ++i)
            {
                pointCloud.Add(PositionComponent.GetPosition3(members[i]).XZ);
            }
        }

        /// <summary>
        /// Rebuilds the group's convex hull from the point cloud (monotone chain): corners counter-
        /// clockwise, points on an edge and repeated points left out. The cloud is sorted in place.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateBoundingVolume(Entity<Sim> groupEntity, Collection<Vector2> pointCloud)
        {
            var hull = groupEntity.GetComponent<ActivationGroupComponent>().ConvexHull;
            hull.Clear();

            int count = pointCloud.Count;
            if (count == 0)
            {
                return;
            }

            pointCloud.Sort(sPointComparer);

            var corners = new Collection<Vector2>(2 * count);

            // Lower chain left to right, then upper chain right to left; a corner that does not
            // turn left is dropped.
            for (int pass = 0; pass < 2; ++pass)
            {
                int chainStart = corners.Count;
                for (int k = 0; k < count; ++k)
                {
                    var point = pass == 0 ? pointCloud[k] : pointCloud[count - 1 - k];
                    while (corners.Count >= chainStart + 2 && Cross(corners[corners.Count - 2], corners[corners.Count - 1], point) <= Real.Zero)
                    {
                        corners.RemoveLast();
                    }
                    corners.Add(point);
                }

                // The chain's last point starts the other chain.
                corners.RemoveLast();
            }

            // All points equal: the hull is that one point.
            if (corners.Count == 0)
            {
                corners.Add(pointCloud[0]);
            }
            else if (corners.Count == 2 && corners[0].Equals(corners[1]))
            {
                corners.RemoveLast();
            }

            for (int i = 0; i < corners.Count; ++i)
            {
                hull.Add(corners[i]);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real Cross(Vector2 o, Vector2 a, Vector2 b)
        {
            return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        }
    }

    public static partial class ActivationGroupHelper
    {
        /// <summary>
        /// An entity that is shut down leaves its activation group, so the group's outline is
        /// worked out without it on the next frame (a group left with one member or none is
        /// dissolved by the activation group processor).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OnDeleted(EntityProcess<Sim, SimCreationPayload> entityProcess, EntityLifetimeStageEvent<Sim> ev)
        {
            if (ev.NewStage != EntityLifetimeStage.Shutdown || !ev.UpdatedEntity.TryGetComponent(out ActivationGroupOwnershipComponent ownership))
            {
                return;
            }

            if (PhysicsSystemHelper.GetActivationGroup(ownership.GroupEntity, out ActivationGroupComponent activationGroup))
            {
                activationGroup.Entities.Remove(ev.UpdatedEntity);
            }

            ev.UpdatedEntity.RemoveComponent<ActivationGroupOwnershipComponent>();
        }
    }

    /// <summary>
    /// Activation group look-ups on the physics side.
    /// </summary>
    public static class PhysicsSystemHelper
    {
        /// <summary>
        /// The group held by the group entity, if the entity is one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetActivationGroup(Entity<Sim> activationGroupOwner, out ActivationGroupComponent activationGroup)
        {
            activationGroup = null;
            return activationGroupOwner.IsValid && activationGroupOwner.TryGetComponent(out activationGroup);
        }
    }
}
