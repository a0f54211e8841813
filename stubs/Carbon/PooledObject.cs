// Stands in for the absent engine: hands out an instance of a pooled type (here always a fresh one).
using System;

namespace Carbon
{
    public static class PooledObject
    {
        public static T Reserve<T>() where T : class
        {
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }
}
