using System.Runtime.CompilerServices;
using Carbon.Core;

namespace Carbon.Simulation.Commands
{
    public abstract partial class SimCommandBase
    {
        /// <summary>
        /// Frame the command runs on, set by the controller from TargetFrame when it is scheduled.
        /// </summary>
        public SimFrameNumber Frame;

        /// <summary>
        /// Frame the issuer asked for; 0 asks for the earliest frame the router allows.
        /// </summary>
        public uint TargetFrame;

        public byte OriginatingPlayerSlotNetworkHash;

        /// <summary>
        /// Position of the command within its frame, given by the buffer in the order commands are
        /// enqueued; every peer sorts a frame's commands by it before they run.
        /// </summary>
        public int CommandOrder;

        public string ThingId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return CommandType.Name; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool IsRetarget() => false;
    }
}
