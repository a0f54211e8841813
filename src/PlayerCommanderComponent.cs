using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The player's side of a commander as the AI infrastructure reads it: the commander, its
    /// index, what it owns and the types it may make.
    /// </summary>
    public sealed class PlayerCommanderComponent
    {
        public readonly CommanderInfo Info = new CommanderInfo();

        public bool IsAddBuildingToTypeCollectionDeferred;

        /// <summary>
        /// The unit types and building types the commander may make.
        /// </summary>
        public readonly Collection<UnitTypeAttributes> AcceptedUnitTypes = new Collection<UnitTypeAttributes>();
        public readonly Collection<BuildingTypeAttributes> AcceptedBuildingTypes = new Collection<BuildingTypeAttributes>();

        /// <summary>
        /// The player index is this commander's.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsCommanders(int playerIndex)
        {
            return playerIndex == Info.Index;
        }

        /// <summary>
        /// The building counts among the commander's owned types.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddBuildingToTypes(Entity<Sim> building)
        {
            Info.Attributes.OwnedTypes.Buildings.TryAdd(building);
        }

        public sealed class CommanderInfo
        {
            public Entity<Sim> Commander;
            public int Index;
            public CommanderAttributes Attributes = new CommanderAttributes();
        }

        public sealed class CommanderAttributes
        {
            public OwnedTypeCollection OwnedTypes = new OwnedTypeCollection();
            public bool IsUnitProductionEnabled;
        }
    }
}
