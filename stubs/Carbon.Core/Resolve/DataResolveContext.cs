// Stands in for the absent engine: resolving a data reference given by key (an object's name in the
// attribute database) for a subject entity, and the database a simulation reads.
using Carbon.Attributes;

namespace Carbon.Core.Resolve
{
    public readonly struct ReferenceSource
    {
        public readonly string Key;

        public ReferenceSource(string key)
        {
            Key = key;
        }
    }

    public readonly struct DataResolveContext
    {
        public readonly IAttributeDatabase Database;
        public readonly object Subject;
        public readonly object Context;

        public DataResolveContext(IAttributeDatabase database, object subject, object context)
        {
            Database = database;
            Subject = subject;
            Context = context;
        }

        // The database's first object of the type whose name is the source's key (null: none).
        public T ResolveReference<T>(ReferenceSource source) where T : class
        {
            if (Database == null || string.IsNullOrEmpty(source.Key))
            {
                return null;
            }
            foreach (T candidate in Database.GetAll<T>())
            {
                if (candidate is ObjectBase named && named.Name == source.Key)
                {
                    return candidate;
                }
            }
            return null;
        }
    }

    public static class Database<TEntity>
    {
        // The attribute database of the running simulation of this entity type.
        public static IAttributeDatabase Instance { get; set; }
    }
}
