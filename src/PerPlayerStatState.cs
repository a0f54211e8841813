/*
 * Stores one value per player slot and fills it from buffered samples. Slots are created when
 * SlotCommandersInitializedEvent arrives on the asynchronous event system, one per initialized
 * commander, each starting at DefaultValue. Before that, samples are dropped and per-player reads
 * return zero. ConsumeSamples drains the buffer into the slots, and GetValue sums them.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;

namespace Carbon.Simulation
{
	public sealed class PerPlayerStatState<TStatAttributes> : StatStateBase<TStatAttributes, PerPlayerStatSample>, IUse<IAsynchronousEventSystem>
	where TStatAttributes : StatAttributesBase
	{
		/// <summary>
		/// Six is only the starting capacity. Count stays zero until the event adds slots.
		/// </summary>
		protected readonly Collection<Real> mPerPlayerValues = new Collection<Real>(6); 
		
		public PerPlayerStatState(TStatAttributes attributes, IStatBuffer buffer) : base(attributes, buffer) {}

        void IUse<IAsynchronousEventSystem>.Bind(IAsynchronousEventSystem service)
        {
            service.AddHandler<SlotCommandersInitializedEvent>(OnSlotCommandersInitializedEvent);
        }

        void IUse<IAsynchronousEventSystem>.Unbind(IAsynchronousEventSystem service)
        {
            service.RemoveHandler<SlotCommandersInitializedEvent>(OnSlotCommandersInitializedEvent);
        }

		public sealed override Real GetValue()
		{
			// With slots holding 2, 3 and 5 the result is 10. With no slots yet, DefaultValue is
			// returned instead of zero.
			if (mPerPlayerValues.Count > 0)
			{
			    Real accum = Real.Zero;
			    foreach (Real val in mPerPlayerValues)
			    {
			        accum += val;
			    }
			    return accum;
			}

		    return DefaultValue;
		}

		public sealed override Real GetValueForPlayer(int playerSlotIndex)
		{
			// Out-of-range indexes, including every index before slots exist, read as zero rather
			// than DefaultValue.
			if (playerSlotIndex >= 0 && playerSlotIndex < mPerPlayerValues.Count)
			{
			    return mPerPlayerValues[playerSlotIndex];
			}
			
			return Real.Zero;
		}

		public override void ConsumeSamples()
		{
			PerPlayerStatSample statSample;
			while (mBuffer.Dequeue(out statSample))
			{
				int playerSlotIndex = statSample.PlayerSlotIndex;
				// A sample whose index has no slot is discarded and not kept for later.
				if (playerSlotIndex >= 0 && playerSlotIndex < mPerPlayerValues.Count)
				{
					// The sample replaces the slot value instead of adding to it, so the latest
					// sample for a slot wins.
					mPerPlayerValues[playerSlotIndex] = statSample.Value;
				}
			}
		}

		private void OnSlotCommandersInitializedEvent(SlotCommandersInitializedEvent ev)
        {
            for (int i = 0; i < ev.SlotInitializedCommanders.Count; i++)
            {
                // Slots are appended, never reset, so a second event adds more slots after the
                // existing ones.
                mPerPlayerValues.Add(DefaultValue);
            }
        }
	}
}
