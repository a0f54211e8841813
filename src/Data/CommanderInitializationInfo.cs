/*
 * Carries what sets up one commander: controlling player, slot, team and slot attributes,
 * serialized metagame data, the commander entity, and allied and hostile slot lists.
 */
using Carbon.Core;
using Carbon.Network;
using Carbon.Attributes;
using Carbon.Core.Types;

using static Carbon.Core.Assertion;

using Carbon.Core.Entities;

namespace Carbon.Simulation.Data
{
    public struct CommanderInitializationInfo
    {
        public NetworkPlayerID  ControllingPlayerID;
        public int              SlotIndex;
        public bool             SlotFilled;
        public TeamAttributes   TeamAttributes;
        public SlotAttributes   SlotAttributes;
        public string           MetagameSerializedData;
        public Entity<Sim>      CommanderEntity;
        /// <summary>
        /// Both arrays are null in a default value of the struct until assigned.
        /// </summary>
        public int[]            AlliedSlots;
        public int[]            HostileSlots;
    }
}
