using Carbon.Core;
using Carbon.Core.Engine;
using Carbon.Core.Utility;

namespace Carbon.Simulation
{
    /// <summary>
    /// Remembers the checksums of the five newest frames, ordered newest first, to spot two
    /// different checksums reported for one frame.
    /// </summary>
    public class ChecksumHistory
    {
        private struct ChecksumMemento
        {
            public uint mFrameNumber;
            public int mChecksum;
        }

        private ChecksumMemento[] mChecksums = new ChecksumMemento[5];

        /// <summary>
        /// The frames the simulation has processed, which tell an older frame from one still
        /// being lodged.
        /// </summary>
        private readonly IFrameController mFrames;

        public ChecksumHistory(IFrameController frames)
        {
            mFrames = frames;
        }

        // Return: if there is a mismatch in our edge detection (we could be still moving on our tick (not badly) but we can't say for sure)
        public bool LodgeChecksum(int checksum, SimFrameNumber frameNumber, out int lodgedChecksum)
        {
            ChecksumMemento memento = new ChecksumMemento { mChecksum = checksum, mFrameNumber = frameNumber.Absolute };
            bool edgeDifference = false;

            lodgedChecksum = 0;
            for (int i = 0; i < mChecksums.Length; ++i)
            {
                // If the frame is already held, its stored checksum is compared with the new one.
                if (memento.mFrameNumber == mChecksums[i].mFrameNumber)
                {
                    edgeDifference = mChecksums[i].mChecksum != memento.mChecksum;

                    // The frame number is older and we've been looping the buffer
                    if (memento.mFrameNumber < mFrames.LastProcessedSimFrame.Absolute)
                    {
                        memento = mChecksums[i];
                        lodgedChecksum = mChecksums[i].mChecksum;

                        // Don't update, we want them to "see" the bad checksum so they are aware of it 
                        break;
                    }

                    // Update
                    lodgedChecksum = memento.mChecksum;
                    mChecksums[i] = memento;
                    break;
                }
                else if (memento.mFrameNumber > mChecksums[i].mFrameNumber)
                {
                    ChecksumMemento swap = mChecksums[i];
                    mChecksums[i] = memento;
                    memento = swap;
                }
            }

            // 0 marks "no checksum".
            lodgedChecksum = lodgedChecksum == memento.mChecksum ? memento.mChecksum : 0; // 0 is an invalid checksum
            return edgeDifference;
        }
    }
}
