using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled per-host state. It holds pending load requests and the occupants queued to unload,
    /// keyed by entity; the occupants inside are the base's Occupants.
    /// </summary>
    public sealed class HostComponent : HostComponentBase<Sim, HostComponent>
    {
        /// <summary>
        /// Requests queued for this host and drained each process step.
        /// </summary>
        public readonly Collection<LoadRequest> LoadRequests = new();
        /// <summary>
        /// Occupants queued to unload at the processor's next step, with each entity as its own
        /// key. The capacity of 32 bounds how many can be queued.
        /// </summary>
        public readonly SortedCollection<Entity<Sim>, Entity<Sim>> EntitiesToUnload = new(32, new EntityKeyComparer<Sim>());

        private UnloadPolicy mPolicy;
        private ActionProviderBase mOnLoadActionProvider;
        private ActionProviderBase mOnUnloadActionProvider;
        private ActionProviderBase mDeathPenaltyActionProvider;
        private bool mUseSuspension;

        public UnloadPolicy Policy
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mPolicy; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mPolicy = value; }
        }

        public ActionProviderBase OnLoadActionProvider
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mOnLoadActionProvider; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mOnLoadActionProvider = value; }
        }

        public ActionProviderBase OnUnloadActionProvider
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mOnUnloadActionProvider; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mOnUnloadActionProvider = value; }
        }

        public ActionProviderBase DeathPenaltyActionProvider
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mDeathPenaltyActionProvider; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mDeathPenaltyActionProvider = value; }
        }

        public bool UseSuspension
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mUseSuspension; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mUseSuspension = value; }
        }

        /// <summary>
        /// The base keeps the host attributes (its capacity); the policy, the actions and the
        /// suspension flag are kept here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HostComponent Reserve(IHostAttributes hostAttributes, UnloadPolicy unloadPolicy, ActionProviderBase onLoadAction, ActionProviderBase onUnloadAction, ActionProviderBase deathPenaltyAction, bool useSuspension)
        {
            HostComponent hostComponent = Reserve<HostComponent>(hostAttributes);

            hostComponent.Policy = unloadPolicy;
            hostComponent.OnLoadActionProvider = onLoadAction;
            hostComponent.OnUnloadActionProvider = onUnloadAction;
            hostComponent.mDeathPenaltyActionProvider = deathPenaltyAction;
            hostComponent.UseSuspension = useSuspension;

            return hostComponent;
        }

        /// <summary>
        /// Removes from the host the occupant node of the entity queued to unload at the given
        /// index; false when that entity is not in the host.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveNodeAt(int index)
        {
            return Occupants.Remove(EntitiesToUnload.GetKeyAtIndex(index));
        }

        /// <summary>
        /// Queues the occupant's node for removal (its unload) at the processor's next step; an
        /// entity not in the host, or already queued, is ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveNodeWithKeyOrIgnore(Entity<Sim> occupant)
        {
            if (Occupants.Contains(occupant) && !EntitiesToUnload.ContainsKey(occupant))
            {
                EntitiesToUnload.Add(occupant, occupant);
            }
        }

        /// <summary>
        /// Clears the collections and action references so a reused component starts empty. Policy
        /// and UseSuspension are left as they were.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            LoadRequests.Clear();
            EntitiesToUnload.Clear();

            mOnLoadActionProvider = null;
            mOnUnloadActionProvider = null;
            mDeathPenaltyActionProvider = null;
        }

        /// <summary>
        /// All three action providers are dereferenced here, so none of them may be null when the
        /// checksum is taken.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            // The request count is fed in twice, once as the seed and once combined.
            int checksum = ChecksumCalculator<int>.Checksum(LoadRequests.Count);
            checksum = ChecksumCalculator<int>.Combine(checksum, LoadRequests.Count);
            checksum = ChecksumCalculator<int>.Combine(checksum, OnLoadActionProvider.GetChecksum());
            checksum = ChecksumCalculator<int>.Combine(checksum, OnUnloadActionProvider.GetChecksum());
            checksum = ChecksumCalculator<int>.Combine(checksum, DeathPenaltyActionProvider.GetChecksum());

            return checksum;
        }
    }
}
