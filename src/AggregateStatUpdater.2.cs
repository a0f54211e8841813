/*
 * Computes an aggregate stat by combining the values of every stat state that
 * GameStatsStateService returns for this stat's attributes. Setup registers the updater with
 * GameStatsUpdaterService under its attributes, and teardown removes it by the same key, so the
 * two calls must be paired. The whole-game value and the per-player value use the same
 * sum-and-count pass, and AggregateMethod shapes the result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;

namespace Carbon.Simulation
{
	public sealed partial class AggregateStatUpdater : StatUpdaterBase<AggregateStatAttributes>, ISetUp, IUse<GameStatsUpdaterService>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<GameStatsUpdaterService>.Bind(GameStatsUpdaterService service) => SubscribeTo(service);

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<GameStatsUpdaterService>.Unbind(GameStatsUpdaterService service) => UnsubscribeFrom(service);

		[MethodImpl(MethodImplOptions.NoInlining)]
		static AggregateStatUpdater()
		{
			SimEvents.ConsumeSamplesPhase.After(InitialStatAggregationTask);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void ISetUp.SetUp()
		{
			var gameStatsUpdaterService = simContext.Service<GameStatsUpdaterService>();
			gameStatsUpdaterService.Add(statAttributes, this);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void ISetUp.TearDown()
		{
			var gameStatsUpdaterService = simContext.Service<GameStatsUpdaterService>();
			gameStatsUpdaterService.Remove(statAttributes);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public sealed override bool IsDirty()
		{
			// Reports dirty when at least one contributing state is dirty. With no contributing
			// states, Any returns false.
			return simContext.Service<GameStatsStateService>().SetState(statAttributes).Any(state => state.IsDirty);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public sealed override Real GetValue()
		{
			var gameStatsStateService = simContext.Service<GameStatsStateService>();
			var allStates = gameStatsStateService.SetState(statAttributes);

			var value = default(Real);
			var valueCount = 0;

			// Each state adds its value and adds one to the count. States worth 5 and 7 reach
			// AggregateMethod as a sum of 12 and a count of 2; with no states it receives the
			// default value and 0.
			foreach (var state in allStates)
			{
				value += state.GetValue();
				valueCount++;
			}

			return AggregateMethod(value, valueCount);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public sealed override Real GetValueForPlayer(int playerSlotIndex)
		{
			var gameStatsStateService = simContext.Service<GameStatsStateService>();
			var allStates = gameStatsStateService.SetState(statAttributes);

			var value = default(Real);
			var valueCount = 0;

			// Same pass as GetValue, but each state contributes its value for the given slot
			// index.
			foreach (var state in allStates)
			{
				value += state.GetValueForPlayer(playerSlotIndex);
				valueCount++;
			}

			return AggregateMethod(value, valueCount);
		}
	}
}
