// Stands in for the absent engine: working memory of a convex hull computation, sized once.
namespace Carbon.Core.Algorithms
{
    public class ConvexHullScratchpad
    {
        private ConvexHullScratchpad(int capacity)
        {
            Capacity = capacity;
        }

        public int Capacity { get; }

        public static ConvexHullScratchpad Reserve(int capacity) => new ConvexHullScratchpad(capacity);
    }
}
