using System.Runtime.CompilerServices;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
    /// <summary>
    /// Runs the commands the controller hands over against the simulation they target.
    /// </summary>
    public sealed class SimCommandHandler
    {
        private readonly SimulationBase mSimulation;

        public SimCommandHandler(SimulationBase simulation)
        {
            mSimulation = simulation;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryDispatch(SimCommandBase command)
        {
            command.Execute(mSimulation);
            return true;
        }
    }
}
