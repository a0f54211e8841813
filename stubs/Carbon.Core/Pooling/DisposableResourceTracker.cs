// Stands in for the absent engine: keeps the release routines of pooled types, for the host to run at shutdown.
using System;
using System.Collections.Generic;

namespace Carbon.Core.Pooling
{
    public static class DisposableResourceTracker
    {
        private static readonly List<Action> sReleases = new List<Action>();

        public static void RegisterDisposableResource<T>(Action release)
        {
            sReleases.Add(release);
        }
    }
}
