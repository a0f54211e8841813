using System.Runtime.CompilerServices;
using Carbon.Core.Collections;

namespace Carbon.Simulation
{
    /// <summary>
    /// A constructor's construction requests that the construction queue processor has taken in
    /// and not yet turned into construction sites, oldest first.
    /// </summary>
    public class ConstructionQueueComponent : PooledComponentBase<Sim, ConstructionQueueComponent>
    {
        /// <summary>
        /// The requests a constructor holds at most, free slots included.
        /// </summary>
        public const int kMaxSlots = 16;

        /// <summary>
        /// The slots kept free of requests (the one being turned into a site).
        /// </summary>
        public const int kMinFreeSlot = 1;

        /// <summary>
        /// The requests turned into sites per constructor and frame.
        /// </summary>
        public const int kMaxProcessedConstructs = 4;

        private readonly Collection<EnqueueConstructionRequest> mRequests = new Collection<EnqueueConstructionRequest>();

        public int QueuedConstructsCount { [MethodImpl(MethodImplOptions.NoInlining)] get { return mRequests.Count; } }

        /// <summary>
        /// Queues the request in the order the requests were made (by construction ID, as the IDs
        /// are drawn); one equal to a queued request (same construction, constructor and
        /// blueprint) is queued once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(EnqueueConstructionRequest request)
        {
            if (mRequests.Contains(request))
            {
                return;
            }

            mRequests.Add(request);
            for (int i = mRequests.Count - 1; i > 0 && mRequests[i - 1].ConstructionID > request.ConstructionID; --i)
            {
                mRequests[i] = mRequests[i - 1];
                mRequests[i - 1] = request;
            }
        }

        /// <summary>
        /// Takes the oldest request off the queue; false when it is empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetNext(out EnqueueConstructionRequest request)
        {
            if (mRequests.Count == 0)
            {
                request = default;
                return false;
            }

            request = mRequests[0];
            mRequests.RemoveAt(0);
            return true;
        }

        /// <summary>
        /// Puts a request taken off the queue back at its head, to be taken next.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutBack(EnqueueConstructionRequest request)
        {
            mRequests.Add(request);
            for (int i = mRequests.Count - 1; i > 0; --i)
            {
                mRequests[i] = mRequests[i - 1];
            }
            mRequests[0] = request;
        }

        /// <summary>
        /// Takes the requests of the construction off the queue; whether there were any.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Remove(uint constructionID)
        {
            bool removed = false;
            for (int i = mRequests.Count - 1; i >= 0; --i)
            {
                if (mRequests[i].ConstructionID == constructionID)
                {
                    mRequests.RemoveAt(i);
                    removed = true;
                }
            }
            return removed;
        }

        /// <summary>
        /// Whether a request of the construction is queued.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Contains(uint constructionID)
        {
            for (int i = 0; i < mRequests.Count; ++i)
            {
                if (mRequests[i].ConstructionID == constructionID)
                {
                    return true;
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            mRequests.Clear();
        }
    }
}
