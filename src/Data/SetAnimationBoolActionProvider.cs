using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Builds an action that sets a boolean animation parameter by name.
    /// </summary>
    [AttributeType]
    public sealed class SetAnimationBoolActionProvider : ActionProviderBase
    {
        /* INITIALIZATION AREA [START]
         * ***********************/
        public SetAnimationBoolActionProvider()
        {
            /* USER FUNCTION [START] */
            /* USER FUNCTION [END] */
        }
        /* 
         * INITIALIZATION AREA [END]
         *************************/

        /* USER PROPERTIES AREA [START]
         * *************************/
        private string parameter;
        /// <summary>
        /// Required string; the parameter's existence and type are not checked here.
        /// </summary>
        [PropertyMetadata(true, "Parameter", "Animation", "The animation parameter to set")]
        [RequiredString]
        public string Parameter
        {
            get
            {
                return this.parameter;
            }
            set
            {
                this.parameter = value;
            }
        }

        /// <summary>
        /// Defaults to false, so an action left unedited clears the parameter.
        /// </summary>
        private bool animationValue;
        [PropertyMetadata(true, "Value", "Animation", "The value of the animation parameter to set")]
        public bool Value
        {
            get
            {
                return this.animationValue;
            }
            set
            {
                this.animationValue = value;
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
            SetAnimationBoolAction action = new SetAnimationBoolAction(this);
            return action;
            /* USER FUNCTION [END] */
        }
        /* 
         *USER FUNCTIONS AREA [END] 
         **************************/
    }

}
