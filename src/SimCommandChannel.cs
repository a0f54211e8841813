/*
 * Holds one channel's array of command frames together with its index, insertion flag, frame
 * bounds and cached view value.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.Numerics.Q32;

namespace Carbon.Simulation
{
	internal class SimCommandChannel
	{
		/// <summary>
		/// Only sealed frames are unsealed; a frame that was never sealed keeps any entries already
		/// added to it.
		/// </summary>
		public void ClearFrameStream()
		{
			foreach ( SimCommandFrame frame in FrameStream )
			{
				if ( frame.Sealed )
				{
					frame.Unseal();
				}
			}
		}

		public SimCommandFrame[]	FrameStream;
		public int					ChannelIndex;
		public bool					AllowsInsertion;
		public SimFrameNumber		LowestFrame;
		public SimFrameNumber		LastFrame;
		public ulong				CachedFramesView;
	}
}
