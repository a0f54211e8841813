/*
 * Integer codes for the capture states, taken from the enum so they can index the processor's
 * state table and serve as switch cases.
 */
using System;

namespace Carbon.Simulation
{
	public static class CaptureState
	{
		public enum CaptureStateEnum
		{
			Inactive,
			Idle,
			Capturing,
			Decaying,
			Reversing,
			Contested,
			Captured,
			Uninitialized
		}

		public const int Inactive = (int)CaptureStateEnum.Inactive;
		public const int Idle = (int)CaptureStateEnum.Idle;
		public const int Capturing = (int)CaptureStateEnum.Capturing;
		public const int Decaying = (int)CaptureStateEnum.Decaying;
		public const int Reversing = (int)CaptureStateEnum.Reversing;
		public const int Contested = (int)CaptureStateEnum.Contested;
		public const int Captured = (int)CaptureStateEnum.Captured;
		public const int Uninitialized = (int)CaptureStateEnum.Uninitialized;

		/// <summary>
		/// Counts every enum value, eight here, so the state table has a slot for each code.
		/// </summary>
		public static readonly int NumberOfStates = Enum.GetValues( typeof( CaptureStateEnum ) ).Length;
		/// <summary>
		/// -1 lies outside every table index, so it cannot be mistaken for a real state.
		/// </summary>
		public static int NoChange = -1;
	}
}
