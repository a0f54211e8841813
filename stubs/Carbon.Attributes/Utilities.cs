// Stands in for the absent engine: member-wise copies of game data entries, which buffed copies of
// an entity's attributes are made and reset with.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Carbon.Attributes
{
    public static class Utilities
    {
        private const BindingFlags kFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const int kMaxDepth = 8;

        // Copies every field of the source into the destination (the same type); an entry held in
        // a field is copied into the destination's own entry there, so the destination never
        // comes to share the source's entries.
        public static void AssignMembers(ObjectBase source, ObjectBase destination)
        {
            Assign(source, destination, 0);
        }

        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type level = type; level != null && level != typeof(object); level = level.BaseType)
            {
                foreach (FieldInfo field in level.GetFields(kFields))
                {
                    yield return field;
                }
            }
        }

        internal static object FindMember(ObjectBase entry, Suid id, int depth)
        {
            if (entry == null || depth > kMaxDepth)
            {
                return null;
            }

            if (entry.ID == id)
            {
                return entry;
            }

            foreach (FieldInfo field in Fields(entry.GetType()))
            {
                if (field.GetValue(entry) is ObjectBase held && !ReferenceEquals(held, entry))
                {
                    object found = FindMember(held, id, depth + 1);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        private static void Assign(ObjectBase source, ObjectBase destination, int depth)
        {
            if (source == null || destination == null || ReferenceEquals(source, destination))
            {
                return;
            }

            foreach (FieldInfo field in Fields(source.GetType()))
            {
                object value = field.GetValue(source);
                if (depth < kMaxDepth && value is ObjectBase held
                    && field.GetValue(destination) is ObjectBase own
                    && !ReferenceEquals(held, own) && own.GetType() == held.GetType())
                {
                    Assign(held, own, depth + 1);
                }
                else
                {
                    field.SetValue(destination, value);
                }
            }
        }
    }

    public static class ObjectCopyExtensions
    {
        // Writes a modification into the entry with the given id held by the target: Set assigns
        // the members of a copied entry to it; other operations and plain values are not known.
        public static void ApplyModification(this object modification, Suid id, ObjectBase target, Carbon.Core.ModificationOperation operation)
        {
            if (operation != Carbon.Core.ModificationOperation.Set || !(modification is ObjectBase entry) || !(target?.GetMemberValueByIndex(id) is ObjectBase destination))
            {
                throw new NotSupportedException($"Cannot apply {operation} of {modification} to {id}.");
            }

            Utilities.AssignMembers(entry, destination);
        }

        // A copy of the value that shares nothing with it: an entry and the entries held in its
        // fields are copied field by field; anything else (a value, a reference to another entry,
        // a list) is the value itself.
        public static object DeepCopy(this object value) => Copy(value, 0);

        private static object Copy(object value, int depth)
        {
            if (!(value is ObjectBase entry))
            {
                return value;
            }

            ObjectBase copy = entry.Clone();
            if (depth < 8)
            {
                foreach (FieldInfo field in Utilities.Fields(entry.GetType()))
                {
                    if (field.GetValue(entry) is ObjectBase held && !ReferenceEquals(held, entry))
                    {
                        field.SetValue(copy, Copy(held, depth + 1));
                    }
                }
            }

            return copy;
        }
    }
}
