using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Audio;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Builds an action that posts a Wwise audio event when run.
    /// </summary>
    [AttributeType]
    public sealed class TriggerAudioActionProvider : ActionProviderBase
    {
        /* INITIALIZATION AREA [START]
         * ***********************/
        public TriggerAudioActionProvider()
        {
            /* USER FUNCTION [START] */
            /* USER FUNCTION [END] */
        }
        /* 
         * INITIALIZATION AREA [END]
         *************************/

        /* USER PROPERTIES AREA [START]
         * *************************/
        private WwiseObjectIDWrapper audioEvent;
        /// <summary>
        /// AudioAssetType restricts the editor picker to Wwise events, so buses or other object
        /// kinds cannot be chosen.
        /// </summary>
        [PropertyMetadata(true, "Audio Event", "Audio", "The audio event to send when this action is run")]
        [AudioAssetType(AudioAssetTypes.Events)]
        public WwiseObjectIDWrapper AudioEvent
        {
            get { return audioEvent; }
            set { audioEvent = value; }
        }

        /* 
         * USER PROPERTIES AREA [END]
         ***************************/

        /* USER FUNCTIONS AREA [START]
         * ***********************/
        protected override ActionBase CreateAction()
        {
            /* USER FUNCTION [START] */
            TriggerAudioAction action = new TriggerAudioAction(this);
            return action;
            /* USER FUNCTION [END] */
        }
        /* 
         *USER FUNCTIONS AREA [END] 
         **************************/
    }

}
