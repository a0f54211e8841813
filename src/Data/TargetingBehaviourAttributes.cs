/*
 * Data object holding two targeting state provider references, one for an entity that is moving
 * and one for an entity that is not; each property simply reads or writes its own private field,
 * with no checks and no shared state between the two.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class TargetingBehaviourAttributes : ObjectBase
    {
        /// <summary>How the entity chooses targets while moving, when no other behaviour is specified.</summary>
        [RequiredReference]
        [PropertyMetadata(true, "Moving Targeting State", "Targeting", "How the entity chooses targets while MOVING (and no other " +
                "behaviour is specified)")]
        public Reference<TargetingStateProvider> MovingTargetingState
        {
            // NoInlining keeps every accessor here a real method call that the JIT may not inline.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return movingTargetingState; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { movingTargetingState = value; }
        }
        /// <summary>
        /// Holds the default Reference value until something assigns it through
        /// MovingTargetingState.
        /// </summary>
        private Reference<TargetingStateProvider> movingTargetingState;

        /// <summary>How the entity chooses targets while not moving, when no other behaviour is specified.</summary>
        [RequiredReference]
        [PropertyMetadata(true, "Idle Targeting State", "Targeting", "How the entity chooses targets while NOT MOVING (and no other " +
                "behaviour is specified)")]
        public Reference<TargetingStateProvider> IdleTargetingState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return idleTargetingState; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { idleTargetingState = value; }
        }
        /// <summary>
        /// The class itself never decides which of the two references applies.
        /// </summary>
        private Reference<TargetingStateProvider> idleTargetingState;
    }
}
