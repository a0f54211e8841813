// Stands in for the absent engine: a stack of nested sections, each holding a value, whose subclass
// hears every push and pop (used to fold section checksums together).
using System.Collections.Generic;
using System.Text;

namespace Carbon.Core
{
    public abstract class HierarchyBuilder<T>
    {
        private const int kNoSection = -1;

        private readonly List<T> mData = new List<T>();
        private readonly List<int> mParents = new List<int>();
        private int mCurrent = kNoSection;

        public T Top => mData[mCurrent];

        public ref T DataAt(int index)
        {
            return ref System.Runtime.InteropServices.CollectionsMarshal.AsSpan(mData)[index];
        }

        public int Push(T data)
        {
            int parent = mCurrent;
            mData.Add(data);
            mParents.Add(parent);
            mCurrent = mData.Count - 1;
            OnPushSection(mCurrent, parent);
            return mCurrent;
        }

        public void Pop()
        {
            int leaving = mCurrent;
            int parent = mParents[leaving];
            OnPopSection(leaving, parent);
            mCurrent = parent;
        }

        public void Clear()
        {
            mData.Clear();
            mParents.Clear();
            mCurrent = kNoSection;
        }

        public void Describe(StringBuilder builder)
        {
            for (int i = 0; i < mData.Count; ++i)
            {
                int depth = 0;
                for (int p = mParents[i]; p != kNoSection; p = mParents[p])
                {
                    ++depth;
                }

                builder.Append(' ', depth * 2).Append(mData[i]).AppendLine();
            }
        }

        protected abstract void OnPushSection(int entering, int parent);

        protected abstract void OnPopSection(int leaving, int parent);
    }
}
