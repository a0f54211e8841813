using System;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;
using JetBrains.Annotations;

namespace Carbon.Simulation
{
    /// <summary>
    /// Action that indicates this principal entity is transitioning either to or from a suspended state.
    /// </summary>
    [AttributeType]
    public class ModifySuspendStateActionProvider : ActionProviderBase
    {
        /// <summary>
        /// The suspension state that the entity will transition to.
        /// </summary>
        [PropertyMetadata(true,
                          "New Suspension State",
                          "Action Settings",
                          "The suspension state that the principal entity will transition to.")]
        public SuspensionStateChange NewSuspensionState
        {
            get
            {
                // The default state is Suspended, so a provider that is never set suspends the
                // entity.
                return newSuspensionState;
            }
            set
            {
                newSuspensionState = value;
            }
        }

        /// <inheritdoc />
        protected override ActionBase CreateAction()
        {
            // The action reads the suspension state from this provider.
            return new ModifySuspendStateAction(this);
        }

        #region Member Variables

        /// <summary>
        /// The suspension state that the entity will transition to.
        /// </summary>
        private SuspensionStateChange newSuspensionState = SuspensionStateChange.Suspend;
        #endregion
    }
}
