/*
 * Designer data for a jump order. It holds the fixed-point windup and recovery times, a required
 * reference to the parabolic motion settings, and two kinds of jump event triggers: one-shot
 * effects keyed by JumpTriggerEventID, and state-based effects that are switched on and off.
 * CreateAction builds a JumpAction from this provider. CopyTo gives a running jump this same
 * provider together with the target as it stood at the call.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;
using Real = Carbon.Core.Numerics.Q64.Real;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class JumpActionProvider : ActionProviderBase, IPostProcessed
    {
        /// <summary>
        /// Both times use the Q64 fixed-point Real type, not floating point. The editor keeps each
        /// of them at zero or above.
        /// </summary>
        private Real windupTime;
        private Real recoveryTime;

        /// <summary>
        /// This is the delay between starting the jump order and the launch. A value of zero means
        /// the entity launches at once.
        /// </summary>
        [PropertyMetadata(true, "Windup Time", "Jump",
            "The amount of time before the entity launches after starting a jump order.")]
        [ValueRange(MinValue = 0)]
        public Real WindupTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => windupTime;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => windupTime = value;
        }

        /// <summary>
        /// This is the delay after landing before another order may start. It is counted from the
        /// landing, not from the launch.
        /// </summary>
        [PropertyMetadata(true, "Recovery Time", "Jump",
            "The amount of time before the entity can start another order upon landing its jump.")]
        [ValueRange(MinValue = 0)]
        public Real RecoveryTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => recoveryTime;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => recoveryTime = value;
        }

        /// <summary>
        /// The parabolic settings are marked required, so the jump always has motion data to
        /// follow.
        /// </summary>
        private Reference<ParabolicAttributes> parabolicAttributes;
        [PropertyMetadata(true, "Parabolic Attributes", "Jump",
            "Attributes that define the parabolic motion for the jumping entity.")]
        [RequiredReference]
        public Reference<ParabolicAttributes> ParabolicAttributes
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => this.parabolicAttributes;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set => this.parabolicAttributes = value;
        }

        /// <summary>
        /// One-shot triggers are grouped by jump event ID, and each fires its effect once when its
        /// event occurs.
        /// </summary>
        private EventTriggerCollection<JumpTriggerEventID, JumpSimEventTrigger> eventTriggers;
        [PropertyMetadata(true, "Event Triggers (One-shots)", "Triggers",
            "The one-shot effects to trigger in response to jump trigger events")]
        public EventTriggerCollection<JumpTriggerEventID, JumpSimEventTrigger> EventTriggers
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => eventTriggers;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => eventTriggers = value;
        }

        /// <summary>
        /// State-based triggers are a separate list from the one-shots: each one switches an effect
        /// on for one event and off again for another.
        /// </summary>
        private Collection<JumpStatefulEventTrigger> statefulEventTriggers;
        [PropertyMetadata(true, "Event Triggers (State-based)", "Triggers",
            "The state-based effects to trigger on/off in response to jump trigger events")]
        public Collection<JumpStatefulEventTrigger> StatefulEventTriggers
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => statefulEventTriggers;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => statefulEventTriggers = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            // The jump action receives this provider and reads its times, its motion settings and
            // both trigger sets from it.
            return new JumpAction(this);
        }

        /// <summary>
        /// The copies a jump keeps of its request's data, apart from the pooled request event:
        /// the provider is designer data that no jump changes, so it stands for its own copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CopyTo(ref Target<Sim> target, out JumpActionProvider copiedProvider, out Target<Sim> copiedTarget)
        {
            // No clone is made: the caller gets this very instance back.
            copiedProvider = this;
            // The target is read through the ref and written to the out value as it stands when
            // CopyTo is called.
            copiedTarget = target;
        }

        /// <summary>
        /// This override runs once the attribute database has finished loading and does no work for
        /// this provider.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnLoadComplete(IAttributeDatabase attributeDB)
        {
        }
    }
}
