/*
 * Configures an action that adds or removes a stack of a referenced status effect. The status
 * effect reference is marked as required. The operation setting chooses whether a stack is added
 * or removed. CreateAction hands this provider to a new ModifyStatusEffectAction, which reads both
 * settings from it.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data.Journal;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class ModifyStatusEffectActionProvider : ActionProviderBase
    {
        private Reference<StatusEffectAttributes> _statusEffectToApply;
        private ModificationOperation _statusEffectOperation;

        [RequiredReference]
        [PropertyMetadata(true, "Status Effect", "Status Effect", "The status effect to trigger.")]
        public Reference<StatusEffectAttributes> StatusEffectToApply
        {
            get => _statusEffectToApply;
            set => _statusEffectToApply = value;
        }

        [PropertyMetadata(true, "Status Effect Operation", "Status Effect", "Whether to add or remove the status effect stack.")]
        public ModificationOperation StatusEffectOperation
        {
            get => _statusEffectOperation;
            set => _statusEffectOperation = value;
        }

        /// <summary>
        /// A new action is built on every call, and each one holds this provider instance.
        /// </summary>
        protected override ActionBase CreateAction()
        {
            return new ModifyStatusEffectAction(this);
        }
    }
}
