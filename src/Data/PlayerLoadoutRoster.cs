/*
 * A value-type loadout: a faction id, one commander item and an array of unit items. Because the
 * struct holds an array reference, plain assignment leaves two rosters sharing one Units array.
 * CreateFrom and Copy instead give the target an array of its own. Equality checks the faction,
 * then the commander, then each unit slot in order, using PlayerLoadoutRosterItem.Equals, which
 * compares only ID and level. The static constructor builds the shared empty and null rosters
 * once.
 */
namespace Carbon.Simulation.Data
{
    using System.Runtime.CompilerServices;
    using Attributes;
    using Core;
    using System;

    using Core.Serialization;

    public struct PlayerLoadoutRoster : IEquatable<PlayerLoadoutRoster>
    {
        /// <summary>
        /// This count sets only the length of kEmptyUnitRoster; nothing here requires Units to have
        /// this length.
        /// </summary>
        public const int kExpectedUnitSlots = 7;
        /// <summary>
        /// kEmptyRoster.Units is this same array, so a roster assigned from kEmptyRoster shares it
        /// until Copy or CreateFrom gives it its own.
        /// </summary>
        public static PlayerLoadoutRosterItem[] kEmptyUnitRoster;
        public static PlayerLoadoutRoster kEmptyRoster;
        /// <summary>
        /// Leaves Units null, so it is never equal to kEmptyRoster: Equals reaches the null check
        /// and returns false.
        /// </summary>
        public static PlayerLoadoutRoster kNullRoster;
        public Suid Faction;
        public PlayerLoadoutRosterItem Commander;
        public PlayerLoadoutRosterItem[] Units;

        [MethodImpl( MethodImplOptions.NoInlining )]
        public static PlayerLoadoutRoster CreateFrom(PlayerLoadoutRoster sourceRoster)
        {
            // Starts from default; Copy then overwrites all three fields.
            var result = new PlayerLoadoutRoster();
            
            result.Copy( sourceRoster );

            return result;
        }

        /// <summary>
        /// Empties the roster: no faction, no commander, and every unit slot emptied in place.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearRoster()
        {
            // Uses default here rather than the Suid.kEmptyId that kEmptyRoster holds.
            Faction = default;
            Commander = PlayerLoadoutRosterItem.Empty;

            // A null Units stays null. A non-null array keeps its length, so a 7-slot roster ends
            // with 7 Empty items. Rosters sharing that array see it cleared too.
            if (Units != null)
            {
                for (int j = 0; j < Units.Length; j++)
                {
                    Units[j] = PlayerLoadoutRosterItem.Empty;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Copy( PlayerLoadoutRoster sourceRoster )
        {
            Faction = sourceRoster.Faction;
            Commander = sourceRoster.Commander;

            // A null source array gives null here, so the copy still compares equal to its source.
            if (sourceRoster.Units == null)
            {
                Units = null;
                return;
            }

            // The new array has the same length, and each item struct is copied by value, while
            // RosterItem and BlueprintItem references inside them stay shared.
            Units = new PlayerLoadoutRosterItem[sourceRoster.Units.Length];

            for (int j = 0; j < sourceRoster.Units.Length; j++ )
            {
                Units[j] = sourceRoster.Units[j];
            }
        }

        /// <summary>Determines whether the specified object is equal to the current object.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals( PlayerLoadoutRoster other )
        {
            if((this.Faction != other.Faction) ||
               (!this.Commander.Equals(other.Commander)))
            {
                return false;
            }

            // Both null gives true; exactly one null gives false.
            if ( Units == null || other.Units == null )
            {
                return Units == other.Units;
            }

            // For example, 7 slots against 6 is unequal even if the first 6 match.
            if ( Units.Length != other.Units.Length )
            {
                return false;
            }

            for ( var i = 0; i < Units.Length; i++ )
            {
                if ( !Units[i].Equals( other.Units[i] ) )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>Determines whether the specified object is equal to the current object.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(PlayerLoadoutRoster lhs, PlayerLoadoutRoster rhs)
        {
            // Both operators go through Equals, so the same null and length rules apply.
            return lhs.Equals( rhs );
        }

        /// <summary>Determines whether the specified object is not equal to the current object.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(PlayerLoadoutRoster lhs, PlayerLoadoutRoster rhs)
        {
            return !lhs.Equals( rhs );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static PlayerLoadoutRoster()
        {
            // Runs once, before the first use of any of these statics.
            kEmptyUnitRoster = new PlayerLoadoutRosterItem[kExpectedUnitSlots];

            for (var i = 0; i < kEmptyUnitRoster.Length; i++)
            {
                kEmptyUnitRoster[i] = PlayerLoadoutRosterItem.Empty;
            }

            kEmptyRoster = new PlayerLoadoutRoster
            {
                Faction = Suid.kEmptyId,
                Commander = PlayerLoadoutRosterItem.Empty,
                Units = kEmptyUnitRoster
            };
            // Faction is left at its default value here.
            kNullRoster = new PlayerLoadoutRoster
            {
                Commander = PlayerLoadoutRosterItem.Empty,
                Units = null
            };
        }
    }
}
