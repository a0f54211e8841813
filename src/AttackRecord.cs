using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// A commander's memory that an entity attacked it: the attacker stays revealed in the
    /// commander's fog of war until Reveal has counted down.
    /// </summary>
    public sealed class AttackRecord
    {
        public Entity<Sim> Attacker;
        public Real Reveal;
        public bool IsCommanderComponentRequired;
    }
}
