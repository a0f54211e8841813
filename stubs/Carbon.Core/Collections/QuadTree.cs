// Stands in for the absent engine: items placed at points, found by rectangle (linear scan in insertion order).
namespace Carbon.Core.Collections
{
    using System.Collections.Generic;
    using Carbon.Core.Numerics.Q64;

    public class QuadTree<T>
    {
        private readonly List<T> mItems = new List<T>();
        private readonly List<Vector2> mPositions = new List<Vector2>();

        public bool Insert(T item, Vector2 position)
        {
            if (mItems.Contains(item))
            {
                return false;
            }

            mItems.Add(item);
            mPositions.Add(position);
            return true;
        }

        public bool Remove(T item)
        {
            int index = mItems.IndexOf(item);
            if (index < 0)
            {
                return false;
            }

            mItems.RemoveAt(index);
            mPositions.RemoveAt(index);
            return true;
        }

        public void FindInRectangle(Rect rectangle, Collection<T> results)
        {
            for (int i = 0; i < mItems.Count; ++i)
            {
                if (rectangle.Contains(mPositions[i]))
                {
                    results.Add(mItems[i]);
                }
            }
        }

        public void Clear()
        {
            mItems.Clear();
            mPositions.Clear();
        }
    }
}
