/*
 * Level-design object, marked for precaching, that keeps splat data as a ulong array, along with a
 * compression flag and an int address and length pair.
 */
using Carbon.Attributes;

namespace Carbon.Simulation.Components.Levels.Design
{
    [AttributeType(PrecacheRequired = true)]
    public class LevelSplatLayer : ObjectBase
    {
        public bool useCompressedArray { get; set; }
        public ulong[] SplatData { get; set; }

        public int SplatBinaryAddr { get; set; }
        public int SplatBinaryLength { get; set; }
    }
}
