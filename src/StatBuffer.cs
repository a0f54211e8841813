using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Fixed-capacity queue of stat samples between the simulation, which enqueues, and the
    /// presentation side, which dequeues. A full buffer refuses a sample instead of growing, so the
    /// producer keeps it and retries later; samples come out in the order they went in.
    /// </summary>
    public abstract class StatBuffer<TStatSample> : IStatBuffer
    {
        private readonly object mLock = new object();
        private readonly TStatSample[] mSamples;
        private int mHead;
        private int mCount;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected StatBuffer(int capacity)
        {
            mSamples = new TStatSample[capacity];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Enqueue(TStatSample sample)
        {
            lock (mLock)
            {
                if (mCount == mSamples.Length)
                {
                    return false;
                }

                mSamples[(mHead + mCount) % mSamples.Length] = sample;
                ++mCount;
                return true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Dequeue(out TStatSample sample)
        {
            lock (mLock)
            {
                if (mCount == 0)
                {
                    sample = default;
                    return false;
                }

                sample = mSamples[mHead];
                mSamples[mHead] = default;
                mHead = (mHead + 1) % mSamples.Length;
                --mCount;
                return true;
            }
        }
    }
}
