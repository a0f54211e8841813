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
    /// <summary>
    /// Writes each merged collision pair to the consistency record so that runs of the simulation
    /// can be compared.
    /// </summary>
    public sealed class RTSCollisionResolutionProcessor : SimProcessorBase
    {
        private static readonly Name sCollisionsLabel = new Name("Collisions");
        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessDiscreteCollisionsDelegate;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            foreach(var entity in entityProcess.QueryEntities(EntityList.RTSCollisionMergeList))
            {
                mProcessDiscreteCollisionsDelegate(entity, consistencyRecord);
            }
        }

        /// <summary>
        /// Assumes the entity has a SceneSurfaceComponent, which every entity in the merge list is
        /// expected to have. Entities with no collisions are skipped before any logging work is
        /// done.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessDiscreteCollisions(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            var collisionComponent = entity.GetComponent<SceneSurfaceComponent>();

            var collisionCount = collisionComponent.CollisionPairCount;

            if(collisionCount == 0)
                return;

            if(consistencyRecord.ShouldLogAgainst(entity))
            {
                // Values are written in the order A, B, offset, pair by pair. Changing that order
                // changes the consistency record.
                using(consistencyRecord.BorrowedValues())
                {
                    foreach(var collisionPayload in collisionComponent.MergedCollisionPairsIterator())
                    {
                        consistencyRecord.AddValue(collisionPayload.CollisionPair.A);
                        consistencyRecord.AddValue(collisionPayload.CollisionPair.B);
                        consistencyRecord.AddValue(collisionPayload.Offset);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Because the pair is sorted, the same two entities always appear as A and B in the same
    /// order, whatever order they collided in.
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
