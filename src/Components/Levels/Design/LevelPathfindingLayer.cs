/*
 * Level-design object, marked for precaching, that holds three BoolArray32 blocking grids: ground,
 * air and game-ready ground. Each grid has a ulong size value stored beside it.
 */
using Carbon.Attributes;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Components.Levels.Design
{
    [AttributeType(PrecacheRequired = true)]
    public class LevelPathfindingLayer : ObjectBase
    {
        public BoolArray32[] GroundPathBlocking { get; set; }
        /// <summary>
        /// This is a separate property; nothing in this class ties it to the array's Length.
        /// </summary>
        public ulong GroundPathBlockingSize { get; set; }

        public BoolArray32[] AirPathBlocking { get; set; }
        public ulong AirPathBlockingSize { get; set; }

        public BoolArray32[] GameReadyGroundPathBlocking { get; set; }
        public ulong GameReadyGroundPathBlockingSize { get; set; }

    }
}
