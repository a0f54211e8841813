/*
 * Stores up to a fixed number of serialized commands for one frame in a single byte array cut into
 * equal slots, one per command. Commands come in through AddFrameDatum or ReadInFrameData, go out
 * through WriteOutFrameData, and are read back by iterating with foreach. Seal computes a CRC over
 * the used bytes of each slot, which turns on Sealed and blocks further adds, and Unseal empties
 * every slot so the frame can be reused.
 */
using Carbon.Core;
using Carbon.Core.IO.Streams;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Carbon.Simulation
{
	/// <summary>
	/// WARNING! Do not serialize this object via a BitStream (General or Binary)! 
	/// Use the custom serialization methods ReadInFrameData() and WriteOutFrameData() instead.
	/// </summary>
	internal class SimCommandFrame
	{
		/// <summary>
		/// Size of each command's slot, and the largest serialized command the frame accepts.
		/// </summary>
		public const int kMaxSerializedCommandSizeBytes = 2048;

		public SimCommandFrame( int commandsPerFrame )
		{
			kMaxNumEntries = commandsPerFrame;

			// Example: 4 commands per frame gives 4 × 2048 = 8192 bytes, all allocated once here.
			kMaxSerializedEntriesBufferSize = kMaxSerializedCommandSizeBytes * kMaxNumEntries; // PER FRAME ALLOCATION

			mSerializedEntryCount = 0;
			mSerializedEntries = new byte[kMaxSerializedEntriesBufferSize]; // ONE BIG ALLOCATION
			mStreams = new MemoryStream[kMaxNumEntries];
			mReaderStreams = new BinaryStreamReader[kMaxNumEntries]; // PER FRAME ALLOCATION
			mWriterStreams = new BinaryStreamWriter[kMaxNumEntries]; // PER FRAME ALLOCATION
			for ( int i = 0; i < kMaxNumEntries; i++ )
			{
				// Slot i wraps the byte range starting at 2048 × i with a fixed capacity of 2048,
				// so slot 2 of the example starts at 4096. Its reader and writer share that
				// stream.
				mStreams[i] = new MemoryStream( mSerializedEntries, kMaxSerializedCommandSizeBytes * i, kMaxSerializedCommandSizeBytes ); // ALLOCATION
				mReaderStreams[i] = new BinaryStreamReader( mStreams[i], lowEndianVarInt: false );
				mWriterStreams[i] = new BinaryStreamWriter( mStreams[i], lowEndianVarInt: false );
			}

			// Writer with no stream, used only to measure how many bytes a command serializes to
			// before it is copied into a slot.
			mMeter = new BinaryStreamWriter( null, lowEndianVarInt: false ); // ALLOCATION
			
			// A CRC equal to Initial means unsealed; Seal is the only step that changes it.
			mDataCRC = CRC32.Initial;
		}

		public bool Sealed
		{
			get { return mDataCRC != CRC32.Initial; }
		}

		/// <summary>
		/// The command is serialized twice: first into the meter to get its size, then, only if it
		/// fits in 2048 bytes, into the next free slot. Returns false without changing anything
		/// when the frame is sealed, full, or the command is too large.
		/// </summary>
		public bool AddFrameDatum( IBinaryStreamSerializable serializable )
		{
			if ( Sealed )
			{
				return false;
			}

			if ( mSerializedEntryCount == kMaxNumEntries )
			{
				return false;
			}

			bool ret = false;

			//get the size of the command 
			mMeter.Truncate();
			serializable.Write( mMeter );

			if ( mMeter.DataLength <= kMaxSerializedCommandSizeBytes )
			{
				BinaryStreamWriter writer = mWriterStreams[mSerializedEntryCount];
				writer.Truncate();

				serializable.Write( writer );

				mSerializedEntryCount++;
				mSerializedSize += mMeter.DataLength;
				ret = true;
			}

			return ret;
		}

		/// <summary>
		/// Expects a 16-bit command count followed, for each command, by a 16-bit length and that
		/// many bytes, the layout WriteOutFrameData produces. Out-of-range counts or lengths throw
		/// InvalidDataException before a slot is touched.
		/// </summary>
		public void ReadInFrameData( BinaryStreamReader reader )
		{
			int serializationSize = 0;

			int commandCount = reader.ReadInt16();
			if ( commandCount < 0 || commandCount > kMaxNumEntries )
			{
				throw new InvalidDataException( "Command count " + commandCount + " is outside the frame capacity of " + kMaxNumEntries + "." );
			}

			for ( int i = 0; i < commandCount; i++ )
			{
				int serializedEntryDataIndex = i * kMaxSerializedCommandSizeBytes;
				int serializedEntryDataLength = reader.ReadInt16();
				if ( serializedEntryDataLength < 0 || serializedEntryDataLength > kMaxSerializedCommandSizeBytes )
				{
					throw new InvalidDataException( "Command length " + serializedEntryDataLength + " is outside the limit of " + kMaxSerializedCommandSizeBytes + " bytes." );
				}
				// The slot's length is set before its bytes are read in, so writing out later uses
				// the length received.
				mStreams[i].SetLength( serializedEntryDataLength );
				reader.ReadBytes( mSerializedEntries, serializedEntryDataIndex, serializedEntryDataLength );
				// Counts the bytes actually read, as AddFrameDatum counts measured bytes, so the
				// same data gives the same size however it arrived.
				serializationSize += serializedEntryDataLength;
			}

			mSerializedSize = serializationSize;
			// The sealed state is left unchanged; Seal must still be called to compute a CRC over
			// the loaded data.
			mSerializedEntryCount = commandCount;
		}

		/// <summary>
		/// Writes the count and then each command's length and bytes from its slot. A length never
		/// exceeds 2048, so it always fits in the 16-bit field.
		/// </summary>
		public void WriteOutFrameData( BinaryStreamWriter writer )
		{
			int commandCount = mSerializedEntryCount;
			writer.WriteInt16( (Int16)commandCount );
			for ( int i = 0; i < commandCount; i++ )
			{
				int serializedEntryDataIndex = i * kMaxSerializedCommandSizeBytes;
				int serializedEntryDataLength = (int)mStreams[i].Length;
				writer.WriteInt16( (Int16)serializedEntryDataLength );
				writer.WriteBytes( mSerializedEntries, serializedEntryDataIndex, serializedEntryDataLength );
			}
		}

		public void Seal( )
		{
			// Starts from the complement of Initial, so even a frame with no commands ends up with
			// a CRC that differs from Initial and counts as sealed.
			mDataCRC = ~CRC32.Initial;
			// Only the used bytes of each command's slot are checksummed.
			for ( int i = 0; i < mSerializedEntryCount; i++ )
			{
				mDataCRC = CRC32.CalculateCrc32c( mSerializedEntries, i * kMaxSerializedCommandSizeBytes, (int)mStreams[i].Length, mDataCRC );
			}
		}

		/// <summary>
		/// Every slot is emptied, not just the used ones, and the count, size and CRC go back to
		/// their start values, so Sealed becomes false and AddFrameDatum works again.
		/// </summary>
		public void Unseal()
		{
			foreach ( MemoryStream stream in mStreams )
			{
				stream.Seek( 0, SeekOrigin.Begin );
				stream.SetLength( 0 );
			}

			mSerializedEntryCount = 0;
			mSerializedSize = 0;
			mDataCRC = CRC32.Initial;
		}

		/// <summary>
		/// The count is captured now, so entries added after this call are not visited.
		/// </summary>
		public CommandEnumerator GetEnumerator()
		{
			return new CommandEnumerator( this, mSerializedEntryCount );
		}

		private readonly int kMaxNumEntries;
		private readonly int kMaxSerializedEntriesBufferSize;

		//CUSTOM VARIABLE LENGTH WRITING
		private readonly byte[]				mSerializedEntries;
		private readonly MemoryStream[]		mStreams;	//writing to a buffer causes a Seek call which moves the internal buffer... this stream wraps mSerializedCommands and keeps track of length itself.
		private readonly BinaryStreamReader[]	mReaderStreams;
		private readonly	BinaryStreamWriter[]	mWriterStreams;
		private readonly BinaryStreamWriter		mMeter;

		/// <summary>
		/// Total used bytes across the stored commands; ReadInFrameData sets it from the lengths it
		/// reads and Unseal sets it back to zero.
		/// </summary>
		private int					mSerializedSize;
		private int					mSerializedEntryCount;

		private uint				mDataCRC;

		/// <summary>
		/// A struct enumerator that visits slot indices 0 to count − 1 and hands out the slot's
		/// existing reader instead of allocating a new one.
		/// </summary>
		public struct CommandEnumerator: IEnumerator<BinaryStreamReader>
		{
			private readonly SimCommandFrame commandFrame;
			private readonly int count;
			private int index;
			
			/// <summary>
			/// Each access resets the shared reader of the current slot, so callers get that same
			/// reader object back on every read.
			/// </summary>
			public BinaryStreamReader Current { get { BinaryStreamReader reader = GetReaderAtIndex(index); reader.Reset(-1); return reader; } }

			/// <summary>
			/// The non-generic Current returns the slot's MemoryStream, not its reader.
			/// </summary>
			object IEnumerator.Current { get { return GetStreamAtIndex( index ); } }

			public CommandEnumerator( SimCommandFrame commandFrame, int count )
			{
				this.commandFrame = commandFrame;
				this.count = count;
				index = -1;
			}

			public bool MoveNext()
			{
				if ( ++index < count )
				{
					return true;
				}

				return false;
			}

			public void Reset()
			{
				index = -1;
			}

			public void Dispose()
			{
				//Do nothing;
			}

			/// <summary>
			/// Past the last entry this returns null rather than throwing.
			/// </summary>
			private BinaryStreamReader GetReaderAtIndex( int index )
			{
				if ( index >= count )
				{
					return null;
				}

				return commandFrame.mReaderStreams[index];
			}

			private MemoryStream GetStreamAtIndex(int index)
			{
				if ( index >= count )
				{
					return null;
				}

				return commandFrame.mStreams[index];
			}
		}
	}
}
