/*
 * Per-run action context: a principal entity, an efficiency scalar, and an accessory target.
 */
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public struct ActionContext
    {
        public Entity<Sim> Principal;
        public Real EfficiencyScalar;

        public Target<Sim> Accessory;
    }
}
