using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The partition of one attack target priority in a target entity collection: the entities of
    /// that priority by position, those of other priorities recorded near them, and the sets the
    /// target partition processor applies to it.
    /// </summary>
    public sealed class PrioritizedTargetPartition
    {
        public readonly byte AttackTargetPriority;

        public readonly TargetPartition Partition;

        /// <summary>
        /// The entities waiting to be added, removed, or moved to the collection of their commander.
        /// </summary>
        public readonly PartitionSetCollection PartitionSets = new PartitionSetCollection();

        /// <summary>
        /// The targets of other priorities recorded in this partition, with their positions.
        /// </summary>
        private readonly Dictionary<Entity<Sim>, Vector2> mAdjacentTargets = new Dictionary<Entity<Sim>, Vector2>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PrioritizedTargetPartition(byte attackTargetPriority, TargetPartition partition)
        {
            AttackTargetPriority = attackTargetPriority;
            Partition = partition;
        }

        public sealed class PartitionSetCollection
        {
            public readonly Collection<Entity<Sim>> EntitiesToAdd = new Collection<Entity<Sim>>();
            public readonly Collection<Entity<Sim>> EntitiesToRemove = new Collection<Entity<Sim>>();
            public readonly Collection<Entity<Sim>> EntitiesToMove = new Collection<Entity<Sim>>();

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Clear()
            {
                EntitiesToAdd.Clear();
                EntitiesToRemove.Clear();
                EntitiesToMove.Clear();
            }
        }

        /// <summary>
        /// Places an entity of this partition's priority at the position.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddTargetByPosition(Entity<Sim> entity, Vector2 position)
        {
            Partition.Remove(entity);
            Partition.Insert(entity, position);
        }

        /// <summary>
        /// Records an entity of another priority at the position.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddAdjacentTarget(Entity<Sim> entity, Vector2 position)
        {
            mAdjacentTargets[entity] = position;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            Partition.Clear();
            PartitionSets.Clear();
            mAdjacentTargets.Clear();
        }

        /// <summary>
        /// The priority and the entities waiting in each set, in the order they wait.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            ChecksumBuilder ret = ChecksumBuilder.Create();
            ret.Add(AttackTargetPriority);
            ret.Add(mAdjacentTargets.Count);
            AddToChecksum(ref ret, PartitionSets.EntitiesToAdd);
            AddToChecksum(ref ret, PartitionSets.EntitiesToRemove);
            AddToChecksum(ref ret, PartitionSets.EntitiesToMove);
            return ret.ToChecksum();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddToChecksum(ref ChecksumBuilder checksum, Collection<Entity<Sim>> entities)
        {
            checksum.Add(entities.Count);
            for (int i = 0, iMax = entities.Count; i < iMax; i++)
            {
                checksum.Add(entities[i].ID);
            }
        }
    }

    public static partial class TargetPriorityHelper
    {
        /// <summary>
        /// Only the first call does anything. Later calls are ignored until Shutdown, even if they
        /// pass a different set. An empty set leaves the highest priority at 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize(SELRENEXHashSet<byte> targetPriorities)
        {
            if (sInitialized == true)
            {
                return;
            }

            sInitialized = true;

            foreach (byte targetPriority in targetPriorities)
            {
                sHighestAttackTargetPriority = targetPriority > sHighestAttackTargetPriority ? targetPriority : sHighestAttackTargetPriority;
            }
        }

        /// <summary>
        /// Resets the state so the next Initialize can rebuild it, for example for a new match.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Shutdown()
        {
            sInitialized = false;
            sHighestAttackTargetPriority = 0;
        }

        /// <summary>
        /// An entity without a TargetPriorityComponent gets the default priority.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte GetAttackTargetPriority(Entity<Sim> entity)
        {
            TargetPriorityComponent targetPriorityComponent = entity.GetComponent<TargetPriorityComponent>();

            if (targetPriorityComponent == null)
            {
                return TargetPriorityHelper.GetDefaultAttackTargetPriority;
            }
            else
            {
                return targetPriorityComponent.EffectiveStateData.AttackPriority;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte GetAttackTargetPriority(Target<Sim> target)
        {
            TargetPriorityComponent targetPriorityComponent = target.TargetEntity.GetComponent<TargetPriorityComponent>();
            if (targetPriorityComponent == null)
            {
                return TargetPriorityHelper.GetDefaultAttackTargetPriority;
            }
            else
            {
                return targetPriorityComponent.EffectiveStateData.AttackPriority;
            }
        }

        /// <summary>
        /// Before Initialize has run, the highest priority is 0, so only priority 0 counts as
        /// highest.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsHighestAttackTargetPriority(byte targetPriority)
        {
            return targetPriority == sHighestAttackTargetPriority;
        }

        /// <summary>
        /// The priority of an entity that names none: the lowest.
        /// </summary>
        public static byte GetDefaultAttackTargetPriority => TargetPriorityAttributes.kMinPriority;

        #region Fields and Constants

        private static bool sInitialized = false;
        private static byte sHighestAttackTargetPriority = 0;

        #endregion
    }
}
