// Stands in for the absent engine: a link from one game data entry to another, by the target's id.
using System;

namespace Carbon.Attributes
{
    public interface IReference
    {
        Suid EntryId { get; }

        ObjectBase Target { get; }

        void Resolve(ObjectBase target);
    }

    public class Reference<T> : IReference, IComparable<Reference<T>> where T : ObjectBase
    {
        private ObjectBase mTarget;

        public Reference()
        {
        }

        public Reference(Suid entryId)
        {
            EntryId = entryId;
        }

        public Suid EntryId { get; private set; }

        public Suid ReferenceID => EntryId;

        public T Value => mTarget as T;

        public T Target => Value;

        public T Resolved => Value;

        public T Data => Value;

        public T Instance => Value;

        public Suid ReferenceSuid => EntryId;

        public bool IsValid => mTarget != null;

        public string Name => mTarget?.Name;

        public static Reference<T> Empty => new Reference<T>();

        public Type ReferencedType => mTarget?.GetType();

        public T QueryEntry() => Value;

        public ObjectBase ReferenceObject => mTarget;

        public bool IsNull => mTarget == null;

        public bool IsNotNull() => mTarget != null;

        public bool IsEmpty() => EntryId == Suid.Empty && mTarget == null;

        public void SetReferenceObject(T target)
        {
            mTarget = target;
            EntryId = target?.ID ?? Suid.Empty;
        }

        public TOther RefParse<TOther>() where TOther : class => mTarget as TOther;

        public TOther Get<TOther>() where TOther : class => RefParse<TOther>();

        public string GetPath() => $"{typeof(T).Name}/{EntryId}";

        public Reference<T> Clone() => new Reference<T>(EntryId) { mTarget = mTarget };

        public int CompareTo(Reference<T> other) => other == null ? 1 : EntryId.CompareTo(other.EntryId);

        ObjectBase IReference.Target => mTarget;

        void IReference.Resolve(ObjectBase target)
        {
            mTarget = target;
        }

        public static implicit operator T(Reference<T> reference) => reference?.Value;
    }

    public static class Reference
    {
        public static Reference<T> GetEmptyReference<T>() where T : ObjectBase => new Reference<T>();

        // A reference that points at an entry made at runtime rather than loaded.
        public static Reference<T> CreateEntityReference<T>(this T entry) where T : ObjectBase
        {
            var reference = new Reference<T>();
            reference.SetReferenceObject(entry);
            return reference;
        }
    }
}
