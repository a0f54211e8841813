using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Builds an action that spawns a one-shot bound FX each time it runs.
    /// </summary>
    [AttributeType]
    public sealed class TriggerBoundFXActionProvider : ActionProviderBase
    {
        /* INITIALIZATION AREA [START]
         * ***********************/
        public TriggerBoundFXActionProvider()
        {
            /* USER FUNCTION [START] */
            /* USER FUNCTION [END] */
        }
        /* 
         * INITIALIZATION AREA [END]
         *************************/

        /* USER PROPERTIES AREA [START]
         * *************************/
        private Reference<BoundFXAttribute> oneShotFXRef;
        /// <summary>
        /// Pair with a StopBoundFXActionProvider that uses this same reference to despawn the
        /// effect.
        /// </summary>
        [PropertyMetadata(true, "FX", "Fx", "The one-shot FX to spawn when this action is run")]
        public Reference<BoundFXAttribute> OneShotFXRef
        {
            get { return oneShotFXRef; }
            set { oneShotFXRef = value; }
        }

        /* 
         * USER PROPERTIES AREA [END]
         ***************************/

        /* USER FUNCTIONS AREA [START]
         * ***********************/
        protected override ActionBase CreateAction()
        {
            /* USER FUNCTION [START] */
            TriggerBoundFXAction action = new TriggerBoundFXAction(this);

            return action;
            /* USER FUNCTION [END] */
        }
        /* 
         *USER FUNCTIONS AREA [END] 
         **************************/
    }

}
