using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
    /// <summary>
    /// Ends the simulation on the frame it runs; the controller schedules it itself when the
    /// session stalls. IsRemote tells whether a peer asked for the end.
    /// </summary>
    public sealed class SimCommandEnd : SimCommandBase<SimCommandEnd>
    {
        public bool IsRemote;

        public override void Execute(SimulationBase sim)
        {
            if (sim is Sim.Simulation simulation)
            {
                simulation.IsSimulationOver = true;
            }
        }

        public override bool ValidateSim(EntitySystem<Sim> againstEntities)
        {
            return true;
        }

        public override bool ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, ICommanderInteractionProvider<TPresEntity> allowedInteractions, EntityMap<Sim, TPresEntity> entityMap)
        {
            return true;
        }

        protected override int OnGetChecksum()
        {
            return Checksum.Combine(ReflectionTypeHelpers.GetType<SimCommandEnd>.kFullNameHashCode, IsRemote ? 1 : 0);
        }

        protected override void OnWrite(BinaryStreamWriter writer)
        {
            writer.WriteBoolean(IsRemote);
        }

        protected override void OnRead(BinaryStreamReader reader)
        {
            IsRemote = reader.ReadBoolean();
        }
    }
}
