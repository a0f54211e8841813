using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics;
using Carbon.Core.Pooling;
using Carbon.Core.Serialization;
using Carbon.Audio;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled external event that sets the speech audio tag of an entity.
    /// </summary>
    public sealed class SetSpeechTagEvent : ExternalEvent<SetSpeechTagEvent>
    {
        public override SetSpeechTagEvent Clone()
        {
            // The clone takes its own pooled instance and a cloned entity so the two events can be
            // released separately.
            SetSpeechTagEvent result = GetPooledInstance();
            result.Entity = Entity.Clone();
            result.AudioTag = AudioTag;
            return result;
        }

        protected sealed override void OnEventReleased()
        {
            // Both fields are reset so a pooled instance holds no entity or tag between uses.
            Entity = default;
            AudioTag = default;
            base.OnEventReleased();
        }

        // ======
        // Fields
        // ======

        private Entity<Sim> entity;
        private AudioTag audioTag;

        /// <summary>
        /// Entity whose speech tag is set.
        /// </summary>
        public Entity<Sim> Entity
        {
            get { return entity; }
            private set { entity = value; }
        }

        /// <summary>
        /// The audio tag used to reference audio.
        /// </summary>
        public AudioTag AudioTag
        {
            get { return audioTag; }
            private set { audioTag = value; }
        }

        // ====================
        // Methods: Constructor
        // ====================

        /// <summary>
        /// Get a pooled event setting the speech audio tag of an entity.
        /// </summary>
        /// <param name="entity">Entity whose speech tag is set.</param>
        /// <param name="tag">The audio tag used to reference audio.</param>
        public static SetSpeechTagEvent GetEvent(
            Entity<Sim> entity,
            AudioTag tag)
        {
            // Every field is set here because the pooled instance may be reused.
            SetSpeechTagEvent result = GetPooledInstance();
            result.Entity = entity;
            result.AudioTag = tag;
            return result;
        }
    }
}
