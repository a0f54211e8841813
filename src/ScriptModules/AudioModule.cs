/*
 * Gives Lua scripts an "audio" module that checks an audio request and posts it as an event
 * through the bound entity process, where the presentation picks it up. Event triggers turn down a
 * zero WwiseShortID, and entity-bound triggers turn down a dead source; each does so with a
 * recoverable error and posts no event. Speech length is read from the bound external audio
 * metadata service. Initialize must run before the entity-bound triggers, because they clear the
 * tag collection it creates.
 */
using Carbon.Audio;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Exceptions;
using Carbon.Core.IO;
using Carbon.Core.Native;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Core.Preconditions;
using Carbon.Core.Services;
using Carbon.Scripting.Lua;
using Real = Carbon.Core.Numerics.Q64.Real;

namespace Carbon.Simulation.ScriptModules
{
    public class AudioModule : Module, IUse<EntityProcess<Sim, SimCreationPayload>>, IUse<ExternalAudioSourcesMetadataService>
    {
        /// <summary>
        /// Starting capacity of the tag collection made in Initialize.
        /// </summary>
        private const int kExpectedTagCollectionSize = 16;
        private const string kAssetsModuleName = "audio";
        
        private AudioTagCollection mTagCollection;
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        private ExternalAudioSourcesMetadataService mExternalAudioSourcesMetadataService;
        
        public override string ModuleName
        {
            get { return kAssetsModuleName; }
        }

        public override void Initialize()
        {
            mTagCollection = new AudioTagCollection(kExpectedTagCollectionSize);
        }

        void IUse<EntityProcess<Sim, SimCreationPayload>>.Bind(EntityProcess<Sim, SimCreationPayload> service)
        {
            mEntityProcess = service;
        }

        void IUse<EntityProcess<Sim, SimCreationPayload>>.Unbind(EntityProcess<Sim, SimCreationPayload> service)
        {
            mEntityProcess = null;
        }

        void IUse<ExternalAudioSourcesMetadataService>.Bind(ExternalAudioSourcesMetadataService service)
        {
            mExternalAudioSourcesMetadataService = service;
        }

        void IUse<ExternalAudioSourcesMetadataService>.Unbind(ExternalAudioSourcesMetadataService service)
        {
            mExternalAudioSourcesMetadataService = null;
        }
        
        #region Audio
        
        [LuaExport]
        public void TriggerAudio(Entity<Sim> sourceEntity, WwiseShortID audioEvent)
        {
            // A zero id is reported as an event missing from the audio table, and the call ends
            // without posting anything.
            if(audioEvent == WwiseShortID.Zero)
            {
                Errors.Recoverable(AudioErrorCodes.NotFound, "Attempting to execute an audio event that is not in the audiotable. Please correct this invalid audio event in the FDL");
                return;
            }
            
            if(sourceEntity.IsAlive)
            {
                // The presentation plays it at the entity; the event carries no tags.
                mTagCollection.Clear();
                mEntityProcess.Post(TriggerAudioActionEvent.GetEvent(sourceEntity, audioEvent));
            }
            else
            {
                Errors.Recoverable(AudioErrorCodes.NotAlive, "Source entity for audio event is not alive");
            }
        }

        [LuaExport]
        public void TriggerGlobalAudio(WwiseShortID audioEvent)
        {
            if(audioEvent == WwiseShortID.Zero)
            {
                Errors.Recoverable(AudioErrorCodes.NotFound, "Attempting to execute an audio event that is not in the audiotable. Please correct this invalid audio event in the FDL");
                return;
            }

            // Global events have no source, so no entity is passed along.
            mEntityProcess.Post(TriggerAudioActionEvent.GetEvent(Entity<Sim>.None, audioEvent));
        }
        
        [LuaExport]
        public void TriggerSpeechForLocID(Entity<Sim> sourceEntity, WwiseShortID speechEventID, string locID)
        {
            // Only the source's liveness is checked here; the speech id is posted as given, even
            // when it is zero.
            if (!sourceEntity.IsAlive)
            {
                Errors.Recoverable(AudioErrorCodes.NotAlive, "Source entity for audio event is not alive");
                return;
            }

            mTagCollection.Clear();
            // The locID string is parsed into a LocStringID, and its Value goes into the event.
            mEntityProcess.Post(TriggerSpeechFileIDEvent.GetEvent(sourceEntity, speechEventID, LocStringID.FromString(locID).Value));
        }

        [LuaExport]
        public Real GetAudioFileLengthInSecondsByLocID(string locIDString)
        {
            LocStringID locID = LocStringID.FromString(locIDString);

            // A loc id with no metadata entry yields Real.Zero rather than an error.
            if (mExternalAudioSourcesMetadataService.TryGetValue(locID, out ExternalAudioSourceMetadata dataFromExternalAudioSourceMetadata))
            {
                return dataFromExternalAudioSourceMetadata.LengthInSec;
            }

            return Real.Zero;
        }

        [LuaExport]
        public void CancelSpeech(Entity<Sim> entity)
        {
            // There is no liveness check here: the cancel event is posted for any entity.
            mEntityProcess.Post(CancelSpeechEvent.GetEvent(entity));
        }

        [LuaExport]
        public WwiseShortID GetAudioIDByName(string audioEventName)
        {
            // Computes the id from the name; scripts can pass the result to the trigger calls,
            // which turn down only a zero id.
            return WwiseShortID.Compute(audioEventName);
        }
        
        [LuaExport]
        public void SetSpeechOverrideTag(Entity<Sim> entity, WwiseShortID key, WwiseShortID value)
        {
            // The tag is built from the value id and the key's string form, so the output of the
            // key's ToString names the tag.
            mEntityProcess.Post(SetSpeechTagEvent.GetEvent(entity, new AudioTag(value, key.ToString())));
        }
        
        [LuaExport]
        public void ClearSpeechOverrideTag(Entity<Sim> entity, WwiseShortID key)
        {
            // A tag of the key with no value clears its override.
            mEntityProcess.Post(SetSpeechTagEvent.GetEvent(entity, new AudioTag(WwiseShortID.Zero, key.ToString())));
        }
        #endregion Audio
    }
}
