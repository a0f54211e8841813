/*
 * Level-design object, marked for precaching, that holds one BoolArray32 array of per-cell hidden
 * state.
 */
using Carbon.Attributes;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Components.Levels.Design
{
    [AttributeType(PrecacheRequired = true)]
    public class LevelHideTerrainLayer : ObjectBase
    {
        public BoolArray32[] CellHiddenState { get; set; }
    }
}
