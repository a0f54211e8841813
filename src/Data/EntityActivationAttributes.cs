/*
 * Configures an entity's activation cycle. It sets the requirements for activating, whether the
 * entity starts active, the action run on activation, the matching deactivation requirements and
 * action, and an optional cap on how many activations are allowed. The properties only store these
 * settings; stepping through the requirement lists and counting activations is done by the code
 * that reads them.
 */
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Attributes that define an entity as being capturable, and its activation/deactivation mechanics.
    /// </summary>
    [AttributeType]
    public sealed class EntityActivationAttributes : EntityBlueprintElement
    {
        /// <summary>
        /// Per its metadata, the list is used in order, one entry per activation attempt, and the
        /// last entry is reused once attempts outnumber entries. For example, with two requirements
        /// and a cap of three, activations use the first, then the second, then the second again.
        /// </summary>
        private Reference<RequirementBase>[] _activationRequirements;
        /// <summary>
        /// When true, the entity begins active even though activation requirements are set.
        /// </summary>
        private bool _startActive;
        private Reference<ActionProviderBase> _onActivationAction;
        /// <summary>
        /// Works like ActivationRequirements: one entry per deactivation attempt, with the last
        /// entry reused past the end of the list.
        /// </summary>
        private Reference<RequirementBase>[] _deactivationRequirements;
        private Reference<ActionProviderBase> _onDeactivationAction;
        /// <summary>
        /// MaximumActivations takes effect only when this flag is set. Without the flag, the
        /// metadata states the entity can always reactivate, whatever the cap holds.
        /// </summary>
        private bool _useMaximumActivations;
        private int _maximumActivations;

        /* - Activation - */

        [PropertyMetadata(true, "Activation Requirement", "Capturable Settings", "The requirement that must be satisfied before the entity activates, and can be captured.  Each time the entity tries to activate, it will use the next requirement in the list as its activation requirement.  If the number of possible activations is greater than the list of requirements, the last item in the list will be used as necessary.")]
        public Reference<RequirementBase>[] ActivationRequirements
        {
            get { return _activationRequirements; }
            set { _activationRequirements = value; }
        }

        [PropertyMetadata(true, "Start Active", "Capturable Settings", "If true, the capturable entity will begin in an active state, even if there is an activation requirement specified, otherwise it will begin in an inactive state.")]
        public bool StartActive
        {
            get { return _startActive; }
            set { _startActive = value; }
        }

        [PropertyMetadata(true, "On Activation Action", "Capturable Settings", "The action that is executed when the entity is activated.")]
        public Reference<ActionProviderBase> OnActivationAction
        {
            get { return _onActivationAction; }
            set { _onActivationAction = value; }
        }

        /* - Deactivation - */

        [PropertyMetadata(true, "Deactivation Requirement", "Capturable Settings", "The requirement that, when satisfied, will deactivate the entity so it can no longer be captured.  Each time the entity tries to deactivate, it will use the next requirement in the list as its deactivation requirement.  If the number of possible deactivations is greater than the list of requirements, the last item in the list will be used as necessary.")]
        public Reference<RequirementBase>[] DeactivationRequirements
        {
            get { return _deactivationRequirements; }
            set { _deactivationRequirements = value; }
        }

        [PropertyMetadata(true, "On Deactivation Action", "Capturable Settings", "The action that is executed when the entity is deactivated.")]
        public Reference<ActionProviderBase> OnDeactivationAction
        {
            get { return _onDeactivationAction; }
            set { _onDeactivationAction = value; }
        }

        /* - Maximum Activations - */

        [PropertyMetadata(true, "Use Maximum Activations", "Capturable Settings", "If checked, the 'Maximum Activations' setting will be used, otherwise the entity can always reactivate itself.")]
        public bool UseMaximumActivations
        {
            get { return _useMaximumActivations; }
            set { _useMaximumActivations = value; }
        }

        /// <summary>
        /// The maximum number of times that the capturable entity can be activated.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Maximum Activations", "Capturable Settings", "The maximum number of times a capturable entity can be activated.")]
        public int MaximumActivations
        {
            get { return _maximumActivations; }
            // The ValueRange minimum of zero is metadata only; this setter stores negative values
            // as given.
            set { _maximumActivations = value; }
        }
    }
}
