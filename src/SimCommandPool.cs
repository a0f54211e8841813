using System.Runtime.CompilerServices;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
    /// <summary>
    /// Where the controller returns a command once it has run or was refused: its scheduling stamp
    /// is cleared, so a command object that is used again starts from no frame and no order.
    /// </summary>
    public sealed class SimCommandPool
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release(SimCommandBase command)
        {
            command.Frame = default;
            command.TargetFrame = 0;
            command.CommandOrder = 0;
        }
    }
}
