// Stands in for the absent engine: disposes an object when the reference is set.
using System;

namespace Carbon.Core.Utility
{
    public static class DisposableExtensions
    {
        public static void DisposeIfReferenceIsNotNull<T>(this T disposable) where T : class, IDisposable
        {
            disposable?.Dispose();
        }
    }
}
