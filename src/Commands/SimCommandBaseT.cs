using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Commands
{
    /// <summary>
    /// Base of the concrete commands: the command type that identifies a command on the wire and in
    /// its ToString is the deriving class itself.
    /// </summary>
    public abstract class SimCommandBase<TCommand> : SimCommandBase where TCommand : SimCommandBase<TCommand>
    {
        public sealed override Type CommandType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return typeof(TCommand); }
        }
    }
}
