/*
 * Collects per-player stat samples. PerPlayerStatUpdaterBase keeps the bound event system,
 * requirement validator and player slot manager, and it creates each commander's sample entry when
 * slot commanders are initialized. On produce it samples every active player that has a commander,
 * and it serves values from StatValues by player slot. The count and score subclasses add
 * event-driven samples under the commander's StableReference, creating nested entries on demand.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Services;

namespace Carbon.Simulation
{
	public abstract partial class PerPlayerStatUpdaterBase<TStatAttributes> : StatUpdaterBase<TStatAttributes, PerPlayerStatSample>, IUse<IEventSystem>, IUse<RequirementValidator<Sim>>, IUse<PlayerSlotManager> where TStatAttributes : StatAttributesBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<IEventSystem>.Bind(IEventSystem service)
		{
			service.SubscribeAuthorization<SlotCommandersInitializedEvent>(OnSlotCommandersInitializedEvent);

			// Derived updaters subscribe their own events through this hook, after the shared
			// authorization handler is in place.
			OnBindEventSystem(service);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<IEventSystem>.Unbind(IEventSystem service)
		{
			service.UnsubscribeAuthorization<SlotCommandersInitializedEvent>(OnSlotCommandersInitializedEvent);

			OnUnbindEventSystem(service);
		}

		/// <summary>
		/// SubjectPassesFilter calls the validator stored here, so filters can be checked only
		/// while this service is bound.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<RequirementValidator<Sim>>.Bind(RequirementValidator<Sim> service) => requirementValidator = service;

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<RequirementValidator<Sim>>.Unbind(RequirementValidator<Sim> service) => requirementValidator = null;

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<PlayerSlotManager>.Bind(PlayerSlotManager service) => playerSlotManager = service;

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<PlayerSlotManager>.Unbind(PlayerSlotManager service) => playerSlotManager = null;

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void OnBindEventSystem(IEventSystem service) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void OnUnbindEventSystem(IEventSystem service) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool IsDirty()
		{
			return StatValues.Dirty;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override Real GetValue()
		{
			var value = default(Real);
			// Every slot counts toward valueCount, including empty slots, which contribute 0.
			// Slots worth 2, nothing and 4 reach AggregateMethod as a sum of 6 and a count of 3.
			var valueCount = simContext.PlayerSlotsCount();

			for (var i = 0; i < valueCount; ++i)
				value += GetValueForPlayer(i);

			return AggregateMethod(value, valueCount);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public sealed override Real GetValueForPlayer(int playerSlotIndex)
		{
			// A slot index without an active player reads as 0 instead of indexing StatValues.
			if (!Player<Sim>.TryGetActiveWithSlot(playerSlotIndex, out var playerRef))
				return 0;

			return StatValues.Collection[playerRef.Slot.Value];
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

				// Existing entries are kept, and only a missing commander entry or DEFAULT index
				// is added, so this can run more than once.
				if (!Samples.Collection.TryGetValue(sampleKey, out var sample))
					Samples.Collection.Add(sampleKey, sample = new());

				sample.TryAdd(StatSampleIndex.DEFAULT, new());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected bool SubjectPassesFilter(Entity<Sim> subject, Entity<Sim> commander, RequirementBase filter)
		{
			return requirementValidator.Validate(subject, commander, filter);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnProduceSamples()
		{
			var simContext = SimContext.Original;

			foreach (var player in Player<Sim>.AllActive)
			{
				var playerSlot = player.Slot;

				if (!simContext.TryGetCommander(playerSlot, out var playerCommander))
					continue;

				var sampleKey = playerCommander.StableReference;
				// Uses the indexer rather than TryGetValue, relying on an entry created earlier,
				// such as the one the slot-commanders handler makes for each commander.
				var sample = Samples.Collection[sampleKey];

				if (!sample.Collection.TryGetValue(StatSampleIndex.DEFAULT, out var sampleAtPlayerSlot))
					sample.Collection.Add(StatSampleIndex.DEFAULT, sampleAtPlayerSlot = new());

				// One sample per active player per pass is computed from the slot index and
				// commander, then added under the DEFAULT index.
				statAttributes.AddSample(statAttributes.CalculateSampleValue(playerSlot.Index, playerCommander), ref sampleAtPlayerSlot);
			}
		}
	}

	public abstract class PerPlayerCountStatUpdaterBase<TStatAttributes> : PerPlayerStatUpdaterBase<TStatAttributes> where TStatAttributes : StatAttributesBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void AddToCount(Entity<Sim> subject, Entity<Sim> commander, RequirementBase filter, Real count)
		{
			// Counting requires the commander to belong to a player; otherwise the update throws
			// instead of crediting nobody.
			if (!commander.TryGetPlayerWithCheck(out var playerRef))
				throw new InvalidOperationException(nameof(subject));

			var commanderKey = commander.StableReference;

			if (!Samples.Collection.TryGetValue(commanderKey, out var samples))
				Samples.Collection.Add(commanderKey, samples = new());

			if (!samples.Collection.TryGetValue(StatSampleIndex.DEFAULT, out var sample))
				samples.Collection.Add(StatSampleIndex.DEFAULT, sample = new());

			// The sample value is derived from the commander and the raw count, such as 1 per
			// construction or the produced quantity.
			statAttributes.AddSample(statAttributes.CalculateSampleValue(commander, count), ref sample);
		}
	}

	public abstract class PerPlayerScoreStatUpdaterBase<TStatAttributes> : PerPlayerStatUpdaterBase<TStatAttributes> where TStatAttributes : StatAttributesBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void AddToScore(Entity<Sim> subject, Entity<Sim> commander, RequirementBase filter, WeightedEntityBlueprintMap weightMap)
		{
			var count = default(Real);

			// Sums the weights of every map entry for the subject's blueprint. Entries of 2 and 3
			// for that blueprint give 5, and entries for other blueprints are ignored.
			foreach (var weight in weightMap)
			{
				var weightedEntity = weight.Entity;
				var weightedCount = (Real)weight.Count;

				if (subject.EntityBlueprint != weightedEntity)
					continue;

				// A matching entry with weight 0 ends the update at once, with no sample and no
				// warning.
				if (weightedCount == 0)
					return;

				count += weightedCount;
			}

			// A total of 0 here means no entry matched or the matches cancelled out. It is logged
			// and no sample is added.
			if (count == 0)
			{
				SafeDebug.LogWarning($"{subject} could not be found in the WeightedEntityBlueprintMap of the {statAttributes.GetType()}");
				return;
			}

			var commanderKey = commander.StableReference;

			if (!Samples.Collection.TryGetValue(commanderKey, out var samples))
				Samples.Collection.Add(commanderKey, samples = new());

			if (!samples.Collection.TryGetValue(StatSampleIndex.DEFAULT, out var sample))
				samples.Collection.Add(StatSampleIndex.DEFAULT, sample = new());

			statAttributes.AddSample(statAttributes.CalculateSampleValue(commander, count), ref sample);
		}
	}
}
