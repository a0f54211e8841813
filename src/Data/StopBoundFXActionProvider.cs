using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Builds an action that despawns a one-shot bound FX previously spawned from the same
    /// BoundFXAttribute.
    /// </summary>
    [AttributeType]
    public sealed class StopBoundFXActionProvider : ActionProviderBase
    {
        /* INITIALIZATION AREA [START]
         * ***********************/
        public StopBoundFXActionProvider()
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
        /// Should name the same BoundFXAttribute as the matching TriggerBoundFXActionProvider so
        /// the stop finds the spawned effect.
        /// </summary>
        [PropertyMetadata(true, "FX", "Fx", "The one-shot FX to despawn when this action is run")]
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
            StopBoundFXAction action = new StopBoundFXAction(this);

            return action;
            /* USER FUNCTION [END] */
        }
        /* 
         *USER FUNCTIONS AREA [END] 
         **************************/
    }

}
