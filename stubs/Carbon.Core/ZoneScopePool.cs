// Stands in for the absent engine: the profiler's named zones (nothing is measured here).
using System;

namespace Carbon.Core
{
    public static class ZoneScopePool
    {
        public static ZoneScope Get(Name name) => new ZoneScope(name);
    }

    public readonly struct ZoneScope : IDisposable
    {
        public readonly Name Name;

        public ZoneScope(Name name)
        {
            Name = name;
        }

        public void Dispose()
        {
        }
    }
}
