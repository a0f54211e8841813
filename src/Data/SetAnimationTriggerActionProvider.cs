using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Builds an action that fires a named animation trigger; unlike the int and bool variants, it
    /// carries no value.
    /// </summary>
    [AttributeType]
    public sealed class SetAnimationTriggerActionProvider : ActionProviderBase
    {
        /* INITIALIZATION AREA [START]
         * ***********************/
        public SetAnimationTriggerActionProvider()
        {
            /* USER FUNCTION [START] */
            /* USER FUNCTION [END] */
        }
        /* 
         * INITIALIZATION AREA [END]
         *************************/

        /* USER PROPERTIES AREA [START]
         * *************************/
        private string trigger;
        /// <summary>
        /// Required string naming the trigger; it is passed on without being checked against the
        /// animator.
        /// </summary>
        [PropertyMetadata(true, "Trigger", "Animation", "The animation trigger to set")]
        [RequiredString]
        public string Trigger
        {
            get
            {
                return this.trigger;
            }
            set
            {
                this.trigger = value;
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
            SetAnimationTriggerAction action = new SetAnimationTriggerAction(this);
            return action;
            /* USER FUNCTION [END] */
        }
        /* 
         *USER FUNCTIONS AREA [END] 
         **************************/
    }

}
