// Stands in for the absent engine: a comparer made from a comparison function.
using System;
using System.Collections.Generic;

namespace Carbon.Core
{
    public sealed class FunctionBasedComparer<T> : IComparer<T>
    {
        private readonly Func<T, T, int> mCompare;

        public FunctionBasedComparer(Func<T, T, int> compare)
        {
            mCompare = compare;
        }

        public int Compare(T x, T y) => mCompare(x, y);
    }
}
