/*
 * Pairs a TagModification with a process-wide sequence number, so two entries for the same tag
 * stay distinct. Equality and hashing use only that number. TagsProcessor removes entries from a
 * tags component by this equality, so a removal has to carry the struct made for the addition, not
 * a new one built from the same modification.
 */
using Carbon.Simulation.Data;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public struct IdentifiedTagModification : IEquatable<IdentifiedTagModification>
    {
        private static int sIDCounter = 0;

        public readonly TagModification TagModification;

        public readonly int ID;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IdentifiedTagModification(TagModification modification)
        {
            TagModification = modification;
            // Each construction takes the next number: the first after startup or after ResetID
            // gets 0, the next gets 1. After ResetID the numbers repeat, so entries made before a
            // reset can equal new ones.
            ID = sIDCounter++;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ResetID()
        {
            sIDCounter = 0;
        }

        #region IEquatable
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object other)
        {
            if (other is IdentifiedTagModification otherTagModification)
                return ID == otherTagModification.ID;

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            return ID;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(IdentifiedTagModification other)
        {
            return ID == other.ID;
        }
    }
    #endregion
}
