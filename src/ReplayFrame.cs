using Carbon.Core;
using Carbon.Core.Utility;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
    // ========================================================================
    // Read: 
    //  - For many data structures during a replay, when it replays commands it will loop through this data structure
    //      and replay any commands at the frame when it occurs
    // 
    // Write:
    //  - For many data structures when a user is not in replay mode but a command occurs, 
    //      we will add it to the appropriate spot in the command structure and it'll get dispatched to the replay when the match
    //      ends
    // ========================================================================
    struct ReplayFrame
    {
        /// <summary>
        /// The sizes noted are bytes, with an 8-byte array reference.
        /// </summary>
        private SimFrameNumber _frameNumber; // 4
        private Checksum _checksum; // 4
        private SimCommandBase[] _simCommands; // 8

        public SimFrameNumber FrameNumber { get { return _frameNumber; } private set { _frameNumber = value; } }
        public SimCommandBase[] Commands { get { return _simCommands; } private set { _simCommands = value; } }
        public Checksum Checksum { get { return _checksum; } private set { _checksum = value; } }

        /// <summary>
        /// Holds the array it is given; the commands are not copied.
        /// </summary>
        public ReplayFrame(SimFrameNumber frameNumber, Checksum checksum, SimCommandBase[] simCommands) : this()
        {
            FrameNumber = frameNumber;
            Checksum = checksum;
            Commands = simCommands;
        }
    }
}
