using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// A commander's memory that an entity attacked it: the attacker stays revealed in the
    /// commander's fog of war until Reveal has counted down; the commander's unit it hit last
    /// (Target) counts as under attack for as long.
    /// </summary>
    public sealed class AttackRecord
    {
        public Entity<Sim> Attacker;
        public Entity<Sim> Target;
        public Real Reveal;
        public bool IsCommanderComponentRequired;
    }
}
