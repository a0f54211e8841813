using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// What the AI reads of a unit prototype: its radius.
    /// </summary>
    public sealed class UnitAttributes
    {
        public static readonly UnitAttributes Default = new UnitAttributes();

        public Real Radius;
    }
}
