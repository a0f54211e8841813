// Stands in for the absent engine: a pool reserved by type; the stand-in makes a fresh instance each time.
using System;

namespace Carbon.Core.Pooling
{
    public static class CarbonPool<T> where T : class
    {
        public static T Reserve()
        {
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }
}
