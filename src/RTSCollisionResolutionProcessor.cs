/*
 * Simulation processor that writes every reported collision into the consistency record each time
 * it runs. DoProcess queries the entities that carry an RTSCollisionMessageComponent and hands
 * each one to ProcessDiscreteCollisions. That method opens a Collisions section and, for each
 * collision, adds both entities' checksums and the offset components. The section and element
 * names come from static Name fields shared by all instances.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Enums;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility.Profiler;
using System;
using System.Runtime.CompilerServices;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class RTSCollisionResolutionProcessor : SimProcessorBase
    {
        private static readonly Name sCollisionsLabel = new Name("Collisions");
        private static readonly Name sCollisionALabel = new Name("A");
        private static readonly Name sCollisionBLabel = new Name("B");
        private static readonly Name sOffsetXLabel = new Name("OffsetX");
        private static readonly Name sOffsetYLabel = new Name("OffsetY");
        private static readonly EntityKeyComparer<Sim> sEntityComparer = new EntityKeyComparer<Sim>();
        /// <summary>
        /// Built once in the constructor, so the method group is not turned into a new delegate on
        /// every call.
        /// </summary>
        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessDiscreteCollisionsDelegate;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTSCollisionResolutionProcessor()
            : base(SimProfilerCategory.Movement, nameof(RTSCollisionResolutionProcessor))
        {
            mProcessDiscreteCollisionsDelegate = ProcessDiscreteCollisions;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            foreach(var entity in entityProcess.EntitySystem.Query().HasAll<RTSCollisionMessageComponent>())
            {
                mProcessDiscreteCollisionsDelegate(entity, consistencyRecord);
            }
        }

        /// <summary>
        /// Assumes the entity has a RTSCollisionMessageComponent, which every entity of the query
        /// has. Entities with no collisions are skipped before any logging work is
        /// done.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessDiscreteCollisions(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            var collisionComponent = entity.GetComponent<RTSCollisionMessageComponent>();

            var collisionCount = collisionComponent.Collisions.Count;

            if(collisionCount == 0)
                return;

            consistencyRecord.BeginSection(sCollisionsLabel);
            foreach(var collision in collisionComponent.Collisions)
            {
                // The pair goes through SortedPair with the shared key comparer, so A and B follow
                // that comparer rather than which entity's component reported the collision.
                var collisionPayload = new RTSCollisionPayload(new SortedPair<Entity<Sim>>(entity, collision.Entity, sEntityComparer), collision.NoCollisionOffset);
                // Each collision adds four elements, always in the order A, B, OffsetX, OffsetY,
                // and the offsets are recorded as the hash codes of their Real components.
                consistencyRecord.AddElement(sCollisionALabel, collisionPayload.CollisionPair.A.GetChecksum());
                consistencyRecord.AddElement(sCollisionBLabel, collisionPayload.CollisionPair.B.GetChecksum());
                consistencyRecord.AddElement(sOffsetXLabel, collisionPayload.Offset.X.GetHashCode());
                consistencyRecord.AddElement(sOffsetYLabel, collisionPayload.Offset.Y.GetHashCode());
            }
            consistencyRecord.EndSection(sCollisionsLabel);
        }
    }

    /// <summary>
    /// Value pair built for each collision: the ordered entity pair and the offset taken from the
    /// collision entry.
    /// </summary>
    public struct RTSCollisionPayload
    {
        public readonly SortedPair<Entity<Sim>> CollisionPair;
        public readonly Vector2 Offset;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTSCollisionPayload(SortedPair<Entity<Sim>> collisionPair, Vector2 offset)
        {
            CollisionPair = collisionPair;
            Offset = offset;
        }
    }
}
