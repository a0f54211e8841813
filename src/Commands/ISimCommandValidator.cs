/*
 * Decides for one simulation command whether it passes validation, as a bool.
 */
using Lidgren.Network;

using Carbon.Core;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Commands
{
    public interface ISimCommandValidator
    {
        bool ValidateCommand(SimCommandBase command);
    }
}
