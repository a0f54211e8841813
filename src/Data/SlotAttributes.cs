/*
 * Data for a player slot: its type, whether it uses up a start location, and the commander
 * blueprints and teams offered in it.
 */
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class SlotAttributes : ObjectBase
    {
        #region Properties

        public SlotType SlotType { get; set; }

        public bool ConsumesStartLocation { get; set; }

        public Reference<EntityBlueprint>[] AvailableCommanderBlueprints { get; set; }
        public Reference<TeamAttributes>[] AvailableTeams { get; set; }

        #endregion Properties
    }
}
