// Stands in for the absent engine: one shared instance per type.
namespace Carbon.Core.Utility
{
    public static class Singleton<T> where T : class, new()
    {
        public static T Instance { get; } = new T();
    }
}
