using System;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Builds an action that fires a portrait animation of the chosen trigger type.
    /// </summary>
    [AttributeType]
    public sealed class TriggerPortraitAnimationActionProvider : ActionProviderBase
    {
        /// <summary>
        /// Should match the TriggerType key of an entry in a PortraitAnimationKeyedCollection for
        /// the action to find an animation.
        /// </summary>
        private PortraitAnimationTriggerType triggerType;

        /* INITIALIZATION AREA [START]
         * ***********************/
        public TriggerPortraitAnimationActionProvider()
        {
            /* USER FUNCTION [START] */
            /* USER FUNCTION [END] */
        }
        /* 
         * INITIALIZATION AREA [END]
         *************************/

        /* USER PROPERTIES AREA [START]
         * *************************/
        [PropertyMetadata(true, "Trigger Type", "Portrait", "The portrait trigger type for this action.")]
        public PortraitAnimationTriggerType TriggerType
        {
            get
            {
                return this.triggerType;
            }
            set
            {
                this.triggerType = value;
            }
        }
        /* 
         * USER PROPERTIES AREA [END]
         ***************************/

        /* USER FUNCTIONS AREA [START]
         * ***********************/
        protected override ActionBase CreateAction()
        {
            /* USER FUNCTION [START] */
            TriggerPortraitAnimationAction action = new TriggerPortraitAnimationAction(this);

            return action;
            /* USER FUNCTION [END] */
        }
        /* 
         *USER FUNCTIONS AREA [END] 
         **************************/
    }

}
