/*
 * Holds per-player stat totals for a stat type and folds the matching PerPlayerStatUpdater's
 * samples into them, while value queries are forwarded to that updater service. ConsumeSamples
 * accumulates each active player's samples into a scratch slot, adds that slot to the running
 * total, then clears it. The slot-commanders event ensures that every commander has a sample entry
 * keyed by its StableReference.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;

namespace Carbon.Simulation
{
	public sealed partial class PerPlayerStatState<TStatAttributes> : StatStateBase<TStatAttributes, PerPlayerStatSample>, IUse<IAsynchronousEventSystem> where TStatAttributes : StatAttributesBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<IAsynchronousEventSystem>.Bind(IAsynchronousEventSystem service)
		{
			SubscribeTo(service);

			// Besides the base subscription, the state also authorizes its handler for
			// SlotCommandersInitializedEvent; Unbind removes both.
			service.SubscribeAuthorization<SlotCommandersInitializedEvent>(OnSlotCommandersInitializedEvent);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<IAsynchronousEventSystem>.Unbind(IAsynchronousEventSystem service)
		{
			UnsubscribeFrom(service);

			service.UnsubscribeAuthorization<SlotCommandersInitializedEvent>(OnSlotCommandersInitializedEvent);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public sealed override Real GetValue()
		{
			return simContext.Service<PerPlayerStatUpdater<TStatAttributes>>().GetValue();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public sealed override Real GetValueForPlayer(int playerSlotIndex)
		{
			return simContext.Service<PerPlayerStatUpdater<TStatAttributes>>().GetValueForPlayer(playerSlotIndex);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void ConsumeSamples()
		{
			var statValueUpdater = simContext.Service<PerPlayerStatUpdater<TStatAttributes>>();

			foreach (var player in Player<Sim>.AllActive)
			{
				var playerSlot = player.Slot;
				var playerSlotValue = playerSlot.Value;

				// A player leaves their slot untouched if they have no commander, or if their
				// commander has no samples or only an empty sample set.
				if (!playerSlot.TryGetCommander(out var playerCommander))
					continue;

				var sampleKey = playerCommander.StableReference;

				if (!Samples.Collection.TryGetValue(sampleKey, out var sample))
					continue;

				if (sample.Collection.Count is 0)
					continue;
				
				// Example: with a total of 10 in slot 2 and an accumulation that leaves 3 in the
				// scratch slot, the total becomes 13. The scratch slot then returns to its default
				// for the next pass.
				statValueUpdater.AccumulateSampleToPlayerSlot(ref PerPlayerStatValues.Collection[playerSlotValue], sample);
				StatValues.Collection[playerSlotValue] += PerPlayerStatValues.Collection[playerSlotValue];
				PerPlayerStatValues.Collection[playerSlotValue] = default;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnSlotCommandersInitializedEvent(SlotCommandersInitializedEvent ev)
		{
			var simContext = SimContext.Original;

			// last minute initialization may be required by some updaters, e.g. under-stomp.
			for (var playerSlotIndex = 0; playerSlotIndex < PerPlayerStatValues.Collection.Length; ++playerSlotIndex)
			{
				if (!simContext.TryGetCommander(playerSlotIndex, out var playerCommander))
					continue;

				var sampleKey = playerCommander.StableReference;

				// Existing entries are kept. A missing commander entry is created, and TryAdd adds
				// the DEFAULT index only if it is absent.
				if (!Samples.Collection.TryGetValue(sampleKey, out var sample))
					Samples.Collection.Add(sampleKey, sample = new());

				sample.TryAdd(StatSampleIndex.DEFAULT, new());
			}
		}
	}
}
