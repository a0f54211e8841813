/*
 * A value type holding one targeting result: an attack target, whether that target counts as in
 * range, and a move target, which may differ from it. None holds Target<Sim>.None for both targets
 * and false for the range flag, and is what a state returns when it has nothing.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Core.Pooling;
using Carbon.Core.Utility.Profiler;
using Carbon.Service;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public struct TargetCandidates : IEquatable<TargetCandidates>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TargetCandidates(Target<Sim> attackTarget, bool attackTargetInRange, Target<Sim> moveTarget)
        {
            AttackTarget = attackTarget;
            AttackTargetInRange = attackTargetInRange;
            MoveTarget = moveTarget;
        }
        
        public readonly Target<Sim> AttackTarget;
        public readonly bool AttackTargetInRange;
        public readonly Target<Sim> MoveTarget;

        public static readonly TargetCandidates None = new TargetCandidates(Target<Sim>.None, false, Target<Sim>.None);

        /// <summary>
        /// Candidates of one target: it is the attack target, counted in range, and the move
        /// target; an invalid target gives None.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TargetCandidates From(Target<Sim> target)
        {
            return target.TargetIsValid ? new TargetCandidates(target, true, target) : None;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(TargetCandidates other)
        {
            // Compares field by field. Example: two candidates with the same targets that differ
            // only in AttackTargetInRange are not equal.
            return AttackTarget.Equals(other.AttackTarget) && AttackTargetInRange == other.AttackTargetInRange && MoveTarget.Equals(other.MoveTarget);
        }
    }
}
