/*
 * Base for targeting states that each produce TargetCandidates for an entity and a payload on
 * enter, exit and each tick, and report a checksum.
 */
using System;

using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;

using static Carbon.Core.Assertion;

using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public abstract class TargetingStateBase
    {
        /// <summary>
        /// Object.GetType is not virtual, so this abstract declaration hides it: a call through
        /// TargetingStateBase reaches the override, while a call through object still returns the
        /// runtime type.
        /// </summary>
        public abstract Type GetType();
        public abstract int GetChecksum();

        public abstract TargetCandidates Enter(Entity<Sim> entity, TargetingStateMachinePayload payload);
        public abstract TargetCandidates Exit(Entity<Sim> entity, TargetingStateMachinePayload payload);
        public abstract TargetCandidates Tick(Entity<Sim> entity, TargetingStateMachinePayload payload);
    }
}
