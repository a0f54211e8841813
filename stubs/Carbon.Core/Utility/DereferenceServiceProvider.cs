// Stands in for the absent engine: services that resolve property paths on a type; none are registered here.
using System;

namespace Carbon.Core.Utility
{
    public interface IDereferenceService
    {
    }

    public static class DereferenceServiceProvider
    {
        public static IDereferenceService GetService(Type type) => null;
    }
}
