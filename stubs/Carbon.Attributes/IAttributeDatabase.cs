// Stands in for the absent engine: the read side of the game data database.
using System;
using System.Collections.Generic;
using Carbon.Core.Collections;

namespace Carbon.Attributes
{
    public sealed class AttributeIDWithName
    {
        public string Key;
        public uint Value;
    }

    public interface IAttributeDatabase
    {
        string Name { get; }

        List<AttributeIDWithName> AttributeIDsWithNames { get; }

        T GetEntry<T>(T fallback) where T : class;

        ObjectBase GetObject(Suid id);

        T GetObject<T>(Suid id) where T : ObjectBase;

        T GetObject<T>(string name) where T : ObjectBase;

        Collection<T> GetAll<T>(bool includeDerived = true) where T : class;

        IEnumerable<T> GetObjectsWhere<T>(Func<T, bool> predicate) where T : class;

        T GetAttribute<T>(string name);

        ObjectBase ResolveReference(Suid id, bool throwIfMissing);

        ObjectBase FindObjectByName(string name);

        bool TryGetType(string typeName, out Type type);

        T ResolveAtrributeHandle<T>(object handle, bool throwIfMissing) where T : class;

        void ForceAttributeChain<T>();
    }

    public interface IAttributeReferenceResolver
    {
        void ForceAttributeChain(string typeName);
    }
}
