/*
 * Schedules simulation commands, swaps commanders on request, and exposes the local commander.
 */
using Carbon.Core.Entities;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
    public interface ICommandScheduler
    {
        void RequestSwapCommander(Entity<Sim> oldCommander, Entity<Sim> newCommander);

        bool ScheduleCommand(SimCommandBase command);
        Entity<Sim> LocalSimCommander { get; }
    }
}
