using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// How far a constructor's construction is paid: the total of its costs and the share of them
    /// paid (0 while its commander's store cannot pay, 1 once paid).
    /// </summary>
    public struct GetCostPayload
    {
        public Entity<Sim> EntityComponent;
        public int Cost;
        public float FillPercentage;
    }
}
