using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Builds an action that sets an integer animation parameter by name.
    /// </summary>
    [AttributeType]
    public sealed class SetAnimationIntActionProvider : ActionProviderBase
    {
        /* INITIALIZATION AREA [START]
         * ***********************/
        public SetAnimationIntActionProvider()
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
        /// Required string naming the animator parameter; it is not checked here that the parameter
        /// exists or is an int.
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
        /// Any int is accepted, including negatives and zero; the default is zero.
        /// </summary>
        private int animationValue;
        [PropertyMetadata(true, "Value", "Animation", "The value of the animation parameter to set")]
        public int Value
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
            SetAnimationIntAction action = new SetAnimationIntAction(this);
            return action;
            /* USER FUNCTION [END] */
        }
        /* 
         *USER FUNCTIONS AREA [END] 
         **************************/
    }

}
