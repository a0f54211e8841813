// Stands in for the absent engine: d-ary min-heap (d = 4) ordered by the item's comparer.
namespace Carbon.Core.Collections
{
    using System.Collections.Generic;

    public class DAryHeap<T>
    {
        private const int kArity = 4;

        private readonly List<T> mItems = new List<T>();
        private readonly IComparer<T> mComparer;

        public DAryHeap(IComparer<T> comparer = null)
        {
            mComparer = comparer ?? Comparer<T>.Default;
        }

        public int Count => mItems.Count;

        public void Clear() => mItems.Clear();

        // The least item (by the comparer), taken out of the heap.
        public T Pop()
        {
            T top = mItems[0];
            int last = mItems.Count - 1;
            mItems[0] = mItems[last];
            mItems.RemoveAt(last);
            int index = 0;
            while (true)
            {
                int least = index;
                for (int child = index * kArity + 1; child <= index * kArity + kArity && child < mItems.Count; ++child)
                {
                    if (mComparer.Compare(mItems[child], mItems[least]) < 0)
                    {
                        least = child;
                    }
                }
                if (least == index)
                {
                    break;
                }
                (mItems[least], mItems[index]) = (mItems[index], mItems[least]);
                index = least;
            }
            return top;
        }

        public void Add(T item)
        {
            mItems.Add(item);
            int index = mItems.Count - 1;
            while (index > 0)
            {
                int parent = (index - 1) / kArity;
                if (mComparer.Compare(mItems[parent], mItems[index]) <= 0)
                {
                    break;
                }

                (mItems[parent], mItems[index]) = (mItems[index], mItems[parent]);
                index = parent;
            }
        }
    }
}
