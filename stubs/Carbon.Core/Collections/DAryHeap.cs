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
