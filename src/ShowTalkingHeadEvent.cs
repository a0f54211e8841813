/*
 * A pooled event asking for a talking head to be shown for a commander, with a portrait asset
 * descriptor and a subtitle string. GetEvent reserves from sInstances and sets all three values.
 * Clone builds another pooled event from the same values, and OnEventReleased returns the instance
 * to the pool.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pipeline;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class ShowTalkingHeadEvent : ExternalEvent<ShowTalkingHeadEvent>
    {
        private Entity<Sim> mCommander;
        private StreamableAssetDescriptor mCharacterPortrait;
        /// <summary>
        /// Clone shares the same string object; .NET strings cannot change, so neither event can
        /// alter the other's subtitle.
        /// </summary>
        private string mSubtitle;

        public Entity<Sim> Commander
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mCommander; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mCommander = value; }
        }

        public StreamableAssetDescriptor CharacterPortrait
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mCharacterPortrait; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mCharacterPortrait = value; }
        }

        public string Subtitle
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mSubtitle; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mSubtitle = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ShowTalkingHeadEvent GetEvent(Entity<Sim> commander, StreamableAssetDescriptor characterPortrait, string subtitle)
        {
            var anEvent = sInstances.Reserve();

            anEvent.Commander = commander;
            anEvent.CharacterPortrait = characterPortrait;
            // There is no null check, so a null subtitle is stored and cloned as it is.
            anEvent.Subtitle = subtitle;

            return anEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ShowTalkingHeadEvent Clone()
        {
            ShowTalkingHeadEvent showTalkingHeadEvent = GetEvent(Commander, CharacterPortrait, Subtitle);

            return showTalkingHeadEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Once released, the instance may be reused by a later GetEvent with other values.
            sInstances.Release(this);
        }
    }
}
