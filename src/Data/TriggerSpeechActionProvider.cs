/*
 * Provider for an action that triggers speech: it stores a collection of audio speech tags, and
 * CreateAction wraps this provider in a new TriggerSpeechAction.
 */
using Carbon.Attributes;
using Carbon.Audio;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class TriggerSpeechActionProvider : ActionProviderBase
    {
        private const int kInitialCollectionSize = 1;

        private AudioTagCollection _prompts;

        [PropertyMetadata( true, "Speech Tags", "Audio", "Speech to trigger when this event is run" )]
        public AudioTagCollection Tags
        {
            get { return _prompts; }
            set { _prompts = value; }
        }

        protected override ActionBase CreateAction()
        {
            return new TriggerSpeechAction(this);
        }
    }
}
