/*
 * Defines five audio and speech events: cancelling speech on an entity, a one-shot sound at a
 * position with a 2D option, speech by event and file ID, a cinematic UI flag, and speech with a
 * set of audio tags. Three have a GetEvent factory that fills a Reserve instance.
 * TriggerSpeechActionEvent keeps its own tag collection and fills it from the caller's, rather
 * than holding the caller's collection.
 */
using System.Runtime.CompilerServices;

using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using Carbon.Core.Events;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Audio;

namespace Carbon.Simulation
{
    public sealed class CancelSpeechEvent : ExternalEvent<CancelSpeechEvent>
    {
        public Entity<Sim> Entity { get; private set; }

        public static CancelSpeechEvent GetEvent(Entity<Sim> entity)
        {
            CancelSpeechEvent ev = Reserve();
            ev.Entity = entity;
            return ev;
        }
    }

    public sealed class TriggerOneShotAudioActionEvent : ExternalEvent<TriggerOneShotAudioActionEvent>
    {
        public WwiseShortID WwiseEvent { get; private set; }
        public Vector3 Position { get; private set; }
        public bool PlayIn2D { get; private set; }
    }

    public sealed class TriggerSpeechFileIDEvent : ExternalEvent<TriggerSpeechFileIDEvent>
    {
        public Entity<Sim> Entity { get; private set; }
        public WwiseShortID SpeechEvent { get; private set; }
        public string FileID { get; private set; }

        /// <summary>
        /// Like CancelSpeechEvent.GetEvent, this assigns every property, so nothing from an earlier
        /// use of the instance remains.
        /// </summary>
        public static TriggerSpeechFileIDEvent GetEvent(Entity<Sim> entity, WwiseShortID speechEvent, string fileID)
        {
            TriggerSpeechFileIDEvent ev = Reserve();
            ev.Entity = entity;
            ev.SpeechEvent = speechEvent;
            ev.FileID = fileID;
            return ev;
        }
    }

    public sealed class TriggerUICinematicModeEvent : ExternalEvent<TriggerUICinematicModeEvent>
    {
        public bool IsActivation { get; private set; }
    }

    public sealed class TriggerSpeechActionEvent : ExternalEvent<TriggerSpeechActionEvent>
    {
        public Entity<Sim> Entity { get; private set; }
        /// <summary>
        /// The field is readonly, so the collection object lasts as long as the instance and only
        /// its contents change.
        /// </summary>
        public readonly AudioTagCollection Tags = new AudioTagCollection();

        /// <summary>
        /// The pooled event keeps its Tags collection; the given tags replace the ones a previous
        /// use left in it.
        /// </summary>
        public static TriggerSpeechActionEvent GetEvent(Entity<Sim> entity, AudioTagCollection tags)
        {
            TriggerSpeechActionEvent ev = Reserve();
            ev.Entity = entity;
            // When tags is null, only this Clear runs, so the event goes out with an empty
            // collection instead of failing.
            ev.Tags.Clear();
            if (tags != null)
            {
                ev.Tags.AddRange(tags);
            }
            return ev;
        }
    }

}
