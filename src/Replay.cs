using System;
using System.Collections.Generic;
using System.IO;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Engine;
using Carbon.Core.IO;
using Carbon.Core.IO.Streams;
using Carbon.Core.Utility;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Records each frame's commands and checksum to a file, or loads a recorded file and hands its
    /// frames back one at a time in frame order. A loaded replay gives the controller's playback
    /// each frame's commands and recorded checksum.
    /// </summary>
    public class Replay : IReplayCommandGen, IReplayChecksumProvider
    {
        private const bool kCompress = false;
        private const int kMaxOpenRetries = 12;

        // Active read state
        private Queue<ReplayFrame> mReplayCommands;

        // Active write state
        private Stream mActiveStream;
        private BinaryStreamWriter mActiveWriter;
        private readonly Func<int, string> mFileNameGenerator;
        // Where the record count follows the header, and the records written so far.
        private long mRecordCountPosition;
        private int mRecordCount;

        // The playback's frame: the commands read for it and the checksum recorded with it.
        private readonly Collection<SimCommandBase> mPlaybackCommands = new Collection<SimCommandBase>();
        private uint mPlaybackFrame;
        private bool mHasPlaybackChecksum;
        private Checksum mPlaybackChecksum;

        private string _filename; // Path name
        private string _replayName;
        private string _dateTime;
        private ReplayHeader _header;
        private SimFrameNumber _lastReplayedFrame;
        private SimFrameNumber _lastRecordedFrame;

        public string Filename { get { return _filename; } private set { _filename = value; } }
        public string ReplayName { get { return _replayName; } private set { _replayName = value; } }
        public string DateTime { get { return _dateTime; } private set { _dateTime = value; } }
        public ReplayHeader Header { get { return _header; } private set { _header = value; } }
        public SimFrameNumber LastReplayedFrame { get { return _lastReplayedFrame; } private set { _lastReplayedFrame = value; } }
        public SimFrameNumber LastRecordedFrame { get { return _lastRecordedFrame; } private set { _lastRecordedFrame = value; } }
        /// <summary>
        /// Both the stream and the writer must be set; EndWrite clears both together, so after it
        /// this reads false.
        /// </summary>
        public bool IsWriting => mActiveWriter != null && mActiveStream != null;

        /// <summary>
        /// The generator names the replay's file; its argument is the attempt, for a taken name.
        /// </summary>
        public Replay(Func<int, string> fileNameGenerator)
        {
            mFileNameGenerator = fileNameGenerator;
            Filename = fileNameGenerator(0);
        }


        public bool Exists()
        {
            return Carbon.Core.IO.File.Exists(Filename);
        }


        /// <summary>
        /// Errors are logged rather than thrown, so a failed load leaves the replay queue as it was
        /// before the call.
        /// </summary>
        public void LoadFromFile()
        {
            try
            {
                using (FileStream fileStream = new FileStream(Filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    LoadFromStream(fileStream);
                }
            }
            catch (Exception e)
            {
                ApplicationLog.Exception(e);
            }
        }


        /// <summary>
        /// File layout: header, then a signed record count, then for each record a frame number, a
        /// checksum, a command array and the commands' owners.
        /// </summary>
        private void LoadFromStream(Stream replayStream)
        {
            BinaryStreamReader reader = new BinaryStreamReader(replayStream);

            // Read in the header
            Header = reader.ReadObject<ReplayHeader>();

            // Read in the number of records we have
            int numFileRecords = reader.ReadInt32();

            // A negative count would mean a corrupt file, and it is refused before any queue is
            // sized from it.
            if (numFileRecords < 0)
            {
                throw new InvalidDataException($"Invalid replay record count: {numFileRecords}");
            }

            // Each record holds at least a frame number and a checksum, so the stream length bounds the record count
            int initialCapacity = numFileRecords;
            if (replayStream.CanSeek)
            {
                // Each record is at least 8 bytes, so a 400-byte stream holds at most 50 records,
                // however large the stored count is.
                long maxRecords = replayStream.Length / (2 * sizeof(uint));
                if (initialCapacity > maxRecords)
                {
                    initialCapacity = (int)maxRecords;
                }
            }

            // Read in a sequential number of records
            mReplayCommands = new Queue<ReplayFrame>(initialCapacity);
            // The loop still runs to the stored count, so a file shorter than the count claims
            // ends in a read exception.
            for (int i = 0; i < numFileRecords; ++i)
            {
                SimFrameNumber simFrameNumber = reader.ReadUInt32();
                Checksum simChecksum = reader.ReadUInt32();
                SimCommandBase[] simCommands = reader.ReadObject<SimCommandBase[]>();
                // Each command runs for the commander that issued it, in the order it ran.
                for (int c = 0; c < simCommands.Length; ++c)
                {
                    simCommands[c].Initialize(reader.ReadEntity<Sim>());
                    simCommands[c].CommandOrder = c;
                }
                LastRecordedFrame = simFrameNumber;

                ReplayFrame replayFrame = new ReplayFrame(simFrameNumber, simChecksum, simCommands);
                mReplayCommands.Enqueue(replayFrame);
            }
        }


        /// <summary>
        /// Reads only the header, so the replay can be listed without loading its commands. Errors
        /// are logged, not thrown.
        /// </summary>
        public void LoadHeader()
        {
            try
            {
                using (FileStream fileStream = new FileStream(Filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    BinaryStreamReader reader = new BinaryStreamReader(fileStream);

                    // Read in the header
                    Header = reader.ReadObject<ReplayHeader>();

                    _replayName = Header.Name;
                    _dateTime = Header.DateTime;
                }
            }
            catch (Exception exception)
            {
                ApplicationLog.Exception(exception);
            }
        }


        /// <summary>
        /// Returns 0 and adds nothing unless the next queued frame is exactly the requested one.
        /// Frames are never skipped, so asking past a gap stalls the queue.
        /// </summary>
        public Checksum ReadCommandsForNextFrame(SimFrameNumber requestedFrame, Collection<SimCommandBase> commandsForNextFrame)
        {
            Checksum checksum = 0;
            if (mReplayCommands.Count > 0)
            {
                ReplayFrame replayFrame = mReplayCommands.Peek();
                if (replayFrame.FrameNumber == requestedFrame)
                {
                    checksum = replayFrame.Checksum;

                    // Take the replay frame off and return it to the caller!
                    replayFrame = mReplayCommands.Dequeue();

                    // LastReplayedFrame is not set when the frame taken is the last one left in
                    // the queue.
                    if (mReplayCommands.Count > 0)
                    {
                        LastReplayedFrame = replayFrame.FrameNumber;
                    }

                    // Commands are appended to the caller's collection; it is not cleared here.
                    for (int i = 0; i < replayFrame.Commands.Length; ++i)
                    {
                        commandsForNextFrame.Add(replayFrame.Commands[i]);
                    }
                }
            }

            return checksum;
        }


        /// <summary>
        /// The commands recorded for the frames the playback advances over, from the frame on; the
        /// frame's own recorded checksum is kept for the check after it has run.
        /// </summary>
        public void GetCommandsForFrame(uint frame, int jump, List<SimCommandBase> commands)
        {
            mPlaybackFrame = frame;
            mHasPlaybackChecksum = false;
            for (uint next = frame; next < frame + (uint)jump; ++next)
            {
                int left = mReplayCommands.Count;
                Checksum checksum = ReadCommandsForNextFrame(SimFrameNumber.FromAbsolute(next), mPlaybackCommands);
                if (next == frame && mReplayCommands.Count < left)
                {
                    mPlaybackChecksum = checksum;
                    mHasPlaybackChecksum = true;
                }
            }
            commands.AddRange(mPlaybackCommands);
            mPlaybackCommands.Clear();
        }


        public bool TryGetChecksumForFrame(uint frame, out Checksum checksum)
        {
            checksum = mPlaybackChecksum;
            return mHasPlaybackChecksum && frame == mPlaybackFrame;
        }


        /// <summary>
        /// Opens the output file and writes the header. If opening fails, the error is logged and
        /// writing is turned off, but the header is still built and kept in memory.
        /// </summary>
        public void BeginWrite(SimulationBaseSettings settings, LevelAttributes levelAttributes)
        {
            // The name takes the last recorded-frame number, plus one, as a suffix.
            ReplayName = $"{settings.LevelName}_{1 + _lastRecordedFrame.Absolute}";
            DateTime = $"{System.DateTime.Now.Date:d}_{System.DateTime.Now.TimeOfDay:g}";
            var badChars = System.IO.Path.GetInvalidFileNameChars();
            // Both strings are used in file names, so every character that is not allowed in a
            // file name becomes an underscore.
            foreach (var badChar in badChars)
            {
                ReplayName = ReplayName.Replace(badChar, '_');
                DateTime = DateTime.Replace(badChar, '_');
            }

            try
            {
                Filename = mFileNameGenerator(0);
                mActiveStream = new FileStream(Filename, FileMode.Create, FileAccess.Write, FileShare.None);
                mActiveWriter = new BinaryStreamWriter(mActiveStream);
                // Reflecting the types has to happen before BeginWrite, and both come before any
                // object is written.
                SerializationTypes<BinaryStreamWriter>.Instance.ReflectType(ref mActiveWriter);
                SerializationTypes<BinaryStreamWriter>.Instance.BeginWrite(ref mActiveWriter);
            }
            catch (Exception e)
            {
                ApplicationLog.Exception(e);
                EndWrite();
            }

            // Build the metadata header
            Header = new ReplayHeader(ReplayName, DateTime, settings, levelAttributes, CarbonProduct.BuildName);

            // Write the metadata header
            if (IsWriting)
            {
                mActiveWriter.WriteObject(Header);
                // The record count follows the header; EndWrite fills it in.
                mRecordCountPosition = mActiveStream.Position;
                mRecordCount = 0;
                mActiveWriter.WriteInt32(0);
            }
        }


        /// <summary>
        /// Returns false and stops recording when a frame fails to write.
        /// </summary>
        public bool WriteCommandsForFrame(SimFrameNumber forFrame, Checksum checksum, Collection<SimCommandBase> commands)
        {
            // Remember our write position (because if we fail from the wrinkle in time, we need to back up and rewrite)
            long savedPosition = mActiveStream.Position;
            // The length is saved too, so a partly written record can be cut off and the file ends
            // on a whole frame.
            long savedLength = mActiveStream.Length;
            try
            {
                // Every frame, commit a buffer after a period of time
                mActiveWriter.WriteUInt32(forFrame.Absolute);
                mActiveWriter.WriteUInt32(checksum);
                mActiveWriter.WriteObjectCollection(commands);
                for (int i = 0; i < commands.Count; ++i)
                {
                    mActiveWriter.WriteEntity(commands[i].Owner);
                }
                ++mRecordCount;
                LastRecordedFrame = forFrame;

                // We're done successfully
                return true;
            }
            catch (Exception e)
            {
                ApplicationLog.Exception(e);
                mActiveStream.SetLength(savedLength);
                mActiveStream.Position = savedPosition;
                EndWrite();
            }

            return false;
        }


        /// <summary>
        /// Safe to call more than once. The file name is asked for again only after the stream is
        /// closed.
        /// </summary>
        public void EndWrite()
        {
            // Begin dispatch of the local stream
            if (IsWriting)
            {
                mActiveStream.Position = mRecordCountPosition;
                mActiveWriter.WriteInt32(mRecordCount);
                mActiveStream.Seek(0, SeekOrigin.End);
                // The serializer is finished before the stream it writes to is disposed.
                SerializationTypes<BinaryStreamWriter>.Instance.EndWrite(ref mActiveWriter);
                mActiveStream.Dispose();
                mActiveWriter.Dispose();

                mActiveStream = null;
                mActiveWriter = null;
            }

            // Find the final file name for the replay and write it out which will return their path for us!
            // This must be done ONLY after the replay file has been saved!
            Filename = mFileNameGenerator(0);
        }
    }

}
