using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Carbon.Core.Entities;
using Carbon.Core.Collections;

namespace Carbon.Simulation
{
    // Pack this struct as tight we can because we internally keep a block array of these entries to avoid
    // allocating memory inside ApplyHighestPriorityTargetChanged.  Packing this tight helps with memory 
    // locality and hopefully with CPU throughput.
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct PrioritizedTargetPartition
    {
        [FieldOffset(0)]
        public readonly byte AttackTargetPriority;

        [FieldOffset(1)]
        public readonly TargetPartition Partition;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PrioritizedTargetPartition(byte attackTargetPriority, TargetPartition partition)
        {
            AttackTargetPriority = attackTargetPriority;
            Partition = partition;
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
            TargetPriorityComponent targetPriorityComponent = target.Get<TargetPriorityComponent>();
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

        #region Fields and Constants

        private static bool sInitialized = false;
        private static byte sHighestAttackTargetPriority = 0;

        #endregion
    }
}
