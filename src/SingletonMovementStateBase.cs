/*
 * One shared instance per movement state type, made when the type is first used, serves every
 * mover. It holds nothing per mover, so its checksum is always zero.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public abstract class SingletonMovementStateBase<TMovementState> : MovementStateBase where TMovementState : SingletonMovementStateBase<TMovementState>, new()
    {
        public static readonly TMovementState Instance = new TMovementState();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override int GetChecksum() => 0;    // Singletons don't need to collate their checksums
    }
}
