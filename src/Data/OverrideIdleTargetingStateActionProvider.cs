/*
 * Designer data for an action that overrides an entity's idle targeting state. It holds a required
 * reference to the replacement state provider and builds an OverrideIdleTargetingStateAction from
 * itself.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class OverrideIdleTargetingStateActionProvider : ActionProviderBase
    {
        private Reference<TargetingStateProvider> targetingState;

        [PropertyMetadata(true, "Targeting State", "Action Settings",
            "The idle targeting state override to use")]
        [RequiredReference]
        public Reference<TargetingStateProvider> TargetingState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.targetingState;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.targetingState = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            // The action receives this provider and reads the targeting state reference from it.
            return new OverrideIdleTargetingStateAction(this);
        }
    }
}
