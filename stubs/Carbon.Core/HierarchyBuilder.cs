// Stands in for the absent engine: a stack of nested sections, each holding one value, kept in push order.
using System;
using System.Text;

namespace Carbon.Core
{
    public abstract class HierarchyBuilder<T>
    {
        private const int kInitialCapacity = 16;

        private T[] mData = new T[kInitialCapacity];
        private int[] mDepth = new int[kInitialCapacity];
        private int[] mOpen = new int[kInitialCapacity];
        private int mCount;
        private int mOpenCount;

        public T Top => mData[mOpen[mOpenCount - 1]];

        public ref T DataAt(int index) => ref mData[index];

        public int Push(T value)
        {
            if (mCount == mData.Length)
            {
                Array.Resize(ref mData, mCount * 2);
                Array.Resize(ref mDepth, mCount * 2);
            }
            if (mOpenCount == mOpen.Length)
            {
                Array.Resize(ref mOpen, mOpenCount * 2);
            }
            int parent = mOpenCount > 0 ? mOpen[mOpenCount - 1] : -1;
            int index = mCount++;
            mData[index] = value;
            mDepth[index] = mOpenCount;
            mOpen[mOpenCount++] = index;
            OnPushSection(index, parent);
            return index;
        }

        public void Pop()
        {
            int leaving = mOpen[--mOpenCount];
            int parent = mOpenCount > 0 ? mOpen[mOpenCount - 1] : -1;
            OnPopSection(leaving, parent);
        }

        public void Clear()
        {
            Array.Clear(mData, 0, mCount);
            mCount = 0;
            mOpenCount = 0;
        }

        public void Describe(StringBuilder builder)
        {
            for (int i = 0; i < mCount; ++i)
            {
                builder.Append(' ', mDepth[i] * 2).Append(mData[i]).AppendLine();
            }
        }

        protected abstract void OnPushSection(int entering, int parent);

        protected abstract void OnPopSection(int leaving, int parent);
    }
}
