/*
 * Level-design object, marked for precaching, whose only data is a bool array of unbuildable
 * flags.
 */
using Carbon.Attributes;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Components.Levels.Design
{
    [AttributeType(PrecacheRequired = true)]
    public class LevelUnbuildableLayer : ObjectBase
    {
        public bool[] UnbuildableData { get; set; }
    }
}
