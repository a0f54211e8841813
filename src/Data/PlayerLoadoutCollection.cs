/*
 * Keeps an ordered list of player loadout slots and answers questions about it: counts of
 * occupied, AI and non-AI slots, and conversions between slot IDs, list indices and network player
 * IDs. Most per-slot lookups go through the two FindPlayerLoadoutSlotIndex overloads, which scan
 * linearly and return -1 on a miss. Slots with a null Loadout stay in the list but are skipped by
 * every count and player-ID match.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Network;
using Carbon.Simulation.Datum;
using Carbon.Simulation.Validation;
using LitJson;

namespace Carbon.Simulation.Data
{
    public class PlayerLoadoutCollection
    {
        #region Fields

        /// <summary>
        /// Readonly, so the list instance never changes; the setter goes through Assign instead of
        /// replacing it, and any List handed out by the getter is this same instance.
        /// </summary>
        private readonly List<PlayerLoadoutSlot> mLoadoutSlots = new List<PlayerLoadoutSlot>();

        /// <summary>
        /// Matches the -1 that List.FindIndex returns when nothing matches, which is why the index
        /// lookups can compare against it directly.
        /// </summary>
        public const int kInvalidIndex = -1;
        #endregion

        public List<PlayerLoadoutSlot> LoadoutSlots
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mLoadoutSlots; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mLoadoutSlots.Assign(value); }
        }

        /// <summary>
        /// Counts occupied slots whose loadout is not AI. For slots [human, AI, empty] this gives
        /// 1, the AI count also gives 1 and TotalPlayerLoadouts gives 2, since empty slots count
        /// toward none of the three.
        /// </summary>
        public int NetworkPlayerLoadoutCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get
            {
                int result = 0;

                foreach (PlayerLoadoutSlot slot in mLoadoutSlots)
                {
                    if (slot.Loadout != null && !slot.Loadout.IsAI)
                        result++;
                }

                return result;
            }
        }

        public int AIplayerLoadoutCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get
            {
                int result = 0;

                foreach (PlayerLoadoutSlot slot in mLoadoutSlots)
                {
                    if (slot.Loadout != null && slot.Loadout.IsAI)
                        result++;
                }

                return result;
            }
        }

        public int TotalPlayerLoadouts
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get
            {
                int result = 0;

                foreach (PlayerLoadoutSlot slot in mLoadoutSlots)
                {
                    if (slot.Loadout != null)
                        result++;
                }

                return result;
            }
        }

        /// <summary>
        /// Returns false both for an unknown slot ID and for an empty slot, so false does not mean
        /// the slot holds a human player; IsLocalPlayerSlot below follows the same pattern.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsAISlot(int slotID)
        {
            int index = FindPlayerLoadoutSlotIndex(slotID);

            if (index == kInvalidIndex)
                return false;

            PlayerLoadoutSlot loadout = mLoadoutSlots[index];

            if (loadout.Loadout == null)
                return false;

            return loadout.Loadout.IsAI;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsLocalPlayerSlot(int slotID)
        {
            int index = FindPlayerLoadoutSlotIndex(slotID);

            if (index == kInvalidIndex)
                return false;

            PlayerLoadoutSlot loadout = mLoadoutSlots[index];

            if (loadout.Loadout == null)
                return false;

            return loadout.Loadout.IsLocalPlayer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsNetworkPlayerPresent(NetworkPlayerID playerID)
        {
            // List.Find yields null when no slot matches, and empty slots are skipped before
            // PlayerID is read.
            return mLoadoutSlots.Find((c) => c.Loadout != null && c.Loadout.PlayerID == playerID) != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<int> GetSlotIDs(PlayerType playerType)
        {
            // Builds a new list on each call, in slot order, and returns it empty when no occupied
            // slot has this player type.
            List<int> results = new List<int>();

            foreach (PlayerLoadoutSlot playerNum in mLoadoutSlots)
            {
                if (playerNum.Loadout != null && playerNum.Loadout.PlayerType == playerType)
                    results.Add(playerNum.SlotID);
            }

            return results;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsPlayerLoadoutPresent(int slotID)
        {
            int index = FindPlayerLoadoutSlotIndex(slotID);

            if (index == kInvalidIndex)
                return false;

            return mLoadoutSlots[index].Loadout != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NetworkPlayerID FindNetworkPlayerID(int slotID)
        {
            int index = FindPlayerLoadoutSlotIndex(slotID);

            if (index != kInvalidIndex)
            {
                PlayerLoadoutSlot loadout = mLoadoutSlots[index];

                if (loadout.Loadout != null)
                {
                    return loadout.Loadout.PlayerID;
                }
            }

            // Also returned when the slot exists but has no loadout.
            return NetworkPlayerID.Invalid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int FindSlotID(NetworkPlayerID playerID)
        {
            // Uses the player-ID overload, so only occupied slots can match and the first match in
            // list order wins.
            int index = FindPlayerLoadoutSlotIndex(playerID);

            if (index != kInvalidIndex)
                return mLoadoutSlots[index].SlotID;

            return PlayerLoadoutSlot.InvalidSlotID;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int FindPlayerLoadoutSlotIndex(NetworkPlayerID playerID)
        {
            return mLoadoutSlots.FindIndex((c) => c.Loadout != null && c.Loadout.PlayerID == playerID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int FindPlayerLoadoutSlotIndex(int slotID)
        {
            // Matches on SlotID alone, whether or not the slot holds a loadout; with duplicate IDs
            // the first one in the list wins.
            return mLoadoutSlots.FindIndex((c) => c.SlotID == slotID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PlayerLoadoutSlot GetPlayerLoadoutSlot(int slotID)
        {
            int index = FindPlayerLoadoutSlotIndex(slotID);

            // Returns the stored slot object itself, which may have a null Loadout; the result is
            // null only when no slot has this ID.
            if (index != kInvalidIndex)
                return mLoadoutSlots[index];

            return null;
        }
    }
}
