/*
 * Tracks which NIS sequences are playing for which groups of commanders, driven entirely by
 * events; DoProcess does nothing. Once the event system is bound, preload, start and interrupt
 * requests are forwarded to the NIS loader service. Start and interrupt also add or remove a
 * pooled NISStatusContainer in mPlayingNIS. State-changed events mark commanders as skipping or
 * retire a completed container, and completion requests record each commander's skip or
 * completion. The handlers use the loader, frame controller and player slot manager, so all four
 * services must be bound before events arrive.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.IO.Streams;
using Carbon.Core.Logging;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Simulation.Data;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class NISProcessor : SimProcessorBase, IUse<IEventSystem>, IUse<PlayerSlotManager>, IUse<IFrameController>, IUse<INISLoaderService>
    {
        /// <summary>
        /// Sets the initial capacity of each container's request list and both sizing arguments of
        /// the container pool.
        /// </summary>
        public const int kNISPlayableCommanderEstimate = 10;

        /// <summary>
        /// Per-playback record holding the requesting commanders, the descriptor, the start frame,
        /// the custom triggers sorted by time, and the commanders that have since skipped or
        /// completed. Containers are reused through the pool, so Release must leave every
        /// collection empty.
        /// </summary>
        private class NISStatusContainer : IReleasable
        {
            /// <summary>
            /// Kept in a static field so each Sort call reuses one delegate; it orders triggers by
            /// DeltaTimeSeconds ascending.
            /// </summary>
            private static readonly Comparison<NISCustomTrigger> kCustomTriggerComparer = CompareCustomTriggers;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private static int CompareCustomTriggers(NISCustomTrigger a, NISCustomTrigger b)
            {
                return a.DeltaTimeSeconds.CompareTo(b.DeltaTimeSeconds);
            }

            public readonly List<NISCustomTrigger> CustomTriggers = new List<NISCustomTrigger>();
            public readonly List<Entity<Sim>> RequestCommanders = new List<Entity<Sim>>(NISProcessor.kNISPlayableCommanderEstimate);
            public readonly HashSet<Entity<Sim>> SkipCommanders = new HashSet<Entity<Sim>>();
            public readonly HashSet<Entity<Sim>> CompletedCommanders = new HashSet<Entity<Sim>>();

            public LevelNISDescriptor Descriptor;
            public SimFrameNumber StartFrame;

            /// <summary>
            /// Appends rather than replaces, so it expects a container fresh from Release. The
            /// triggers are copied before sorting, so the loader's own list keeps its order.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void OnReserve(
                IEnumerable<Entity<Sim>> commanders,
                SimFrameNumber startFrame,
                LevelNISDescriptor descriptor,
                List<NISCustomTrigger> customTriggers)
            {
                RequestCommanders.AddRange(commanders);
                StartFrame = startFrame;
                Descriptor = descriptor;
                CustomTriggers.AddRange(customTriggers);
                CustomTriggers.Sort(kCustomTriggerComparer);
            }

            /// <summary>
            /// Clears the four collections only; Descriptor and StartFrame keep their old values
            /// until the next OnReserve overwrites them.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Release()
            {
                RequestCommanders.Clear();
                SkipCommanders.Clear();
                CompletedCommanders.Clear();
                CustomTriggers.Clear();
            }
        }


        private readonly LevelNISAttributes mLevelNISAttributes;

        private Real mDeltaTime;

        private IEventSystem mSimEventSystem;
        private PlayerSlotManager mPlayerSlotManager;
        private INISLoaderService mNISLoaderService;
        private IFrameController mFrameController;

        private Dictionary<Entity<Sim>, HashSet<LevelNISDescriptor>> mCommanderPreloadedNISTable;
        private List<NISStatusContainer> mPlayingNIS;
        private StackPool<NISStatusContainer> mNISStatusContainerPool;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NISProcessor()
            : base(SimProfilerCategory.Other, nameof(NISProcessor))
        {
            mPlayingNIS = new List<NISStatusContainer>();
            mNISStatusContainerPool = new StackPool<NISStatusContainer>(nameof(NISProcessor), () => new NISStatusContainer(), kNISPlayableCommanderEstimate, kNISPlayableCommanderEstimate);
            // A container going back to the pool forgets its commanders and triggers.
            mNISStatusContainerPool.ItemReleaser = container => container.Release();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
        }

        /// <summary>
        /// Returns the first container whose descriptor equals the given one and whose
        /// RequestCommanders include every given commander. This is a subset test: a container for
        /// {A, B} matches a request for {A} but not one for {A, C}. An empty commanders list
        /// matches any container with that descriptor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private NISStatusContainer FindContainer(List<NISStatusContainer> sourceList,
            List<Entity<Sim>> commanders,
            LevelNISDescriptor descriptor)
        {
            foreach (var container in sourceList)
            {
                if (container.Descriptor != descriptor)
                {
                    continue;
                }

                bool found_match = true;
                foreach (var commander in commanders)
                {
                    if (container.RequestCommanders.Contains(commander) == false)
                    {
                        found_match = false;
                        break;
                    }
                }

                if (found_match)
                {
                    return container;
                }
            }

            return null;
        }

        /// <summary>
        /// Only the earliest playing container that lists the commander is reported, even if
        /// several do.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsCommanderViewingNIS(Entity<Sim> commander, out NISStatusContainer commanderNIS)
        {
            commanderNIS = null;
            foreach (var container in mPlayingNIS)
            {
                if (container.RequestCommanders.Contains(commander))
                {
                    commanderNIS = container;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the descriptor reaches the loader; nothing is recorded, so preloading adds no entry
        /// to mPlayingNIS.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PreloadNIS(List<Entity<Sim>> commanders, LevelNISDescriptor descriptor)
        {
            mNISLoaderService.PreloadNIS(descriptor);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartNIS(List<Entity<Sim>> commanders, LevelNISDescriptor descriptor)
        {
            var existing_container = FindContainer(mPlayingNIS, commanders, descriptor);
            if (existing_container != null)
            {
                // Trying to start an already started NIS. This can happen when a commander directly requests NIS start without using preload
                // and the NIS gets its commanders mix and matched across different commanders due to overlapping invites.
                return;
            }

            // If the pool yields null, a new container is built, so a start never fails for lack
            // of pooled items.
            NISStatusContainer playing_container = mNISStatusContainerPool.ReserveObject()
                                                   ?? new NISStatusContainer();

            List<NISCustomTrigger> custom_triggers = mNISLoaderService.GetCustomTriggersForNIS(descriptor);
            // Playback is stamped as starting on the frame after the current one.
            playing_container.OnReserve(commanders, mFrameController.CurrentSimFrame + 1, descriptor, custom_triggers);
            mPlayingNIS.Add(playing_container);

            mNISLoaderService.StartNIS(descriptor);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InterruptNIS(List<Entity<Sim>> commanders, LevelNISDescriptor descriptor)
        {
            var existing_container = FindContainer(mPlayingNIS, commanders, descriptor);
            if (existing_container == null)
            {
                // No-op - there was no NIS to interrupt. This can happen when a player mashes through the NIS and an error has occurred
                // before playback begins
                return;
            }

            // Removed from the playing list before going back to the pool, whose releaser clears
            // it, so no live entry points at a recycled container.
            mPlayingNIS.Remove(existing_container);
            mNISLoaderService.InterruptNIS(descriptor);

            mNISStatusContainerPool.ReleaseObject(existing_container);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnNISStateChangedEvent(NISStateChangedEvent ev)
        {
            // The event only names the NIS, so its descriptor is looked up through the loader
            // before matching against the event's commanders.
            NISStatusContainer nis = FindContainer(mPlayingNIS, ev.Commanders, mNISLoaderService.GetNIS(ev.NISName));
            if (nis == null)
            {
                // In the future, we may want to make this a hard fail (e.g. throw), however soon through playtesting it is evident that sometimes, the game
                // disables GUI interactions early which prevents state machines from exiting. In such cases, a GUI interaction (if possible) will attempt to
                // invoke an NIS completion request (occasionally for the same NIS) which ends up soft failing here.
                return;
            }

            switch (ev.NewState)
            {
                case NISStateChangedEvent.NISState.Playing:
                {
                    break;
                }
                case NISStateChangedEvent.NISState.Interrupted:
                {
                    var commanders = nis.RequestCommanders;
                    // Acts only when the event's commanders include the container's first
                    // requester; indexing element 0 assumes the container holds at least one
                    // commander.
                    if (ev.Commanders.Contains(commanders[0]))
                    {
                        // Every requester of this NIS is marked as skipping in every playing
                        // container that lists it, not just this one.
                        foreach (var c in commanders)
                        {
                            foreach (var container in mPlayingNIS)
                            {
                                if (container.RequestCommanders.Contains(c))
                                {
                                    container.SkipCommanders.Add(c);
                                }
                            }
                        }

                        if (commanders.Count > 1)
                        {
                            // Frame number divided by ticks per second, then multiplied by 1000:
                            // frame 300 at 30 ticks per second logs 10000.
                            double func_seconds = mFrameController.CurrentSimFrame.Value / (double)mFrameController.TicksPerSecond * 1000;
                            Logger.LogInfo($"[Trailing SIM] Skip NIS message for ALL commanders in {nis.Descriptor.NISName}, (f{func_seconds})");
                        }
                        else
                        {
                            Logger.LogInfo($"[Trailing SIM] Skip NIS message for ({mPlayerSlotManager.GetPlayerSlotByControlEntity(commanders[0])}) while playing {nis.Descriptor.NISName}, (f{mFrameController.CurrentSimFrame})");
                        }
                    }

                    break;
                }
                case NISStateChangedEvent.NISState.Completed:
                {
                    // Same first-requester check; only then is the container removed and returned
                    // to the pool, which clears it.
                    if (ev.Commanders.Contains(nis.RequestCommanders[0]))
                    {
                        mPlayingNIS.Remove(nis);
                        mNISStatusContainerPool.ReleaseObject(nis);
                    }

                    break;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRequestCompleteNISPlaybackEvent(RequestCompleteNISPlaybackEvent ev)
        {
            // A commander not listed in any playing NIS only produces an error log.
            if (IsCommanderViewingNIS(ev.Commander, out NISStatusContainer nis) == false)
            {
                Logger.LogError($"[NIS] Completion requested on non-existing NIS by PSN {mPlayerSlotManager.GetPlayerSlotByControlEntity(ev.Commander)}");
                return;
            }

            // NOT Removing from playing NIS, because we need to keep this around for future commanders who might connect and need to play it
            if (ev.NISSkipped)
            {
                nis.SkipCommanders.Add(ev.Commander);
            }
            else
            {
                // HashSet.Add returns true only when the commander was absent, so the empty body
                // runs at most once and a repeated request changes nothing.
                while (nis.CompletedCommanders.Add(ev.Commander))
                {
                    //Add this commander such that he can reassemble into the NIS when playing again
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnNISStateRequestEvent(RequestNISStateChangeEvent ev)
        {
            // Each request resolves the name to a descriptor through the loader before
            // dispatching; values outside the three requests are ignored.
            switch (ev.Request)
            {
                case RequestNISStateChangeEvent.NISStateRequest.Preload:
                    PreloadNIS(ev.Commanders, mNISLoaderService.GetNIS(ev.NISName));
                    return;
                case RequestNISStateChangeEvent.NISStateRequest.Start:
                    StartNIS(ev.Commanders, mNISLoaderService.GetNIS(ev.NISName));
                    return;
                case RequestNISStateChangeEvent.NISStateRequest.Interrupt:
                    InterruptNIS(ev.Commanders, mNISLoaderService.GetNIS(ev.NISName));
                    break;
                default:
                    return;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IEventSystem>.Bind(IEventSystem service)
        {
            // Keeps the service and subscribes the three handlers. Unbind removes the same three
            // method groups, so no handler stays registered after the reference is dropped.
            mSimEventSystem = service;

            service.SubscribeTo<NISStateChangedEvent>(OnNISStateChangedEvent);
            service.SubscribeTo<RequestCompleteNISPlaybackEvent>(OnRequestCompleteNISPlaybackEvent);
            service.SubscribeTo<RequestNISStateChangeEvent>(OnNISStateRequestEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IEventSystem>.Unbind(IEventSystem service)
        {
            service.UnsubscribeFrom<NISStateChangedEvent>(OnNISStateChangedEvent);
            service.UnsubscribeFrom<RequestCompleteNISPlaybackEvent>(OnRequestCompleteNISPlaybackEvent);
            service.UnsubscribeFrom<RequestNISStateChangeEvent>(OnNISStateRequestEvent);

            mSimEventSystem = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<PlayerSlotManager>.Bind(PlayerSlotManager service)
        {
            mPlayerSlotManager = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<PlayerSlotManager>.Unbind(PlayerSlotManager service)
        {
            mPlayerSlotManager = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<INISLoaderService>.Bind(INISLoaderService service)
        {
            mNISLoaderService = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<INISLoaderService>.Unbind(INISLoaderService service)
        {
            mNISLoaderService = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IFrameController>.Bind(IFrameController service)
        {
            mFrameController = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IFrameController>.Unbind(IFrameController service)
        {
            mFrameController = null;
        }
    }
}
