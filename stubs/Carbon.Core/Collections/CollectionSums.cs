// Stands in for the absent engine: sums over collections of numbers.
namespace Carbon.Core.Collections
{
    public static class CollectionSums
    {
        public static int TotalSum(this Collection<int> collection)
        {
            int sum = 0;
            for (int i = 0; i < collection.Count; ++i)
            {
                sum += collection[i];
            }

            return sum;
        }
    }
}
