using System.Runtime.CompilerServices;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
    /// <summary>
    /// Checks a scheduled command against the simulation's entities with the command's own
    /// ValidateSim.
    /// </summary>
    public sealed class SimSideCommandValidator : ISimCommandValidator
    {
        private readonly SimulationBase mSimulation;

        public SimSideCommandValidator(SimulationBase simulation)
        {
            mSimulation = simulation;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ValidateCommand(SimCommandBase command)
        {
            return command.ValidateSim(mSimulation.EntitySystem);
        }
    }
}
