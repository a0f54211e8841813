/*
 * Stat state that keeps the latest local-player flag read from its buffer. Its numeric values are
 * always zero, so callers read OnlyInfantryEntity instead.
 */
using Carbon.Core;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
	public sealed class LocalPlayerStatState<TStatAttributes> : StatStateBase<TStatAttributes, LocalPlayerStatSample>
	where TStatAttributes : StatAttributesBase
	{
		#region Readonly/Const Properties
		/// <summary>
		/// Receives the OnlyFilterEntity flag from samples under a different name. It stays false
		/// until a sample arrives.
		/// </summary>
		protected bool mOnlyInfantryEntity;

		public bool OnlyInfantryEntity
		{
			get
			{
				return mOnlyInfantryEntity;
			}
		}
		#endregion

		#region Public Methods

		public LocalPlayerStatState(TStatAttributes attributes, IStatBuffer buffer) : base(attributes, buffer) {}

		public sealed override Real GetValue()
		{
			return Real.Zero;
		}

		public sealed override Real GetValueForPlayer(int playerSlotIndex)
		{
			return Real.Zero;
		}

        public override void ConsumeSamples()
        {
            LocalPlayerStatSample statSample;

            // The buffer is drained completely on each call.
            while (mBuffer.Dequeue(out statSample))
            {
                // Each sample overwrites the previous one, so only the newest counts. An empty
                // buffer keeps the old value.
                mOnlyInfantryEntity = statSample.OnlyFilterEntity;
            }
        }
		#endregion
	}
}
