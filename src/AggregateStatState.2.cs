/*
 * Exposes the aggregate stat's value to readers by forwarding each value query to the
 * AggregateStatUpdater service. It binds to the game stats state provider, and its setup and
 * teardown register and unregister the stats.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;

namespace Carbon.Simulation
{
	public sealed class AggregateStatState : StatStateBase<AggregateStatAttributes>, ISetUp, IUse<IGameStatsStateProvider>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<IGameStatsStateProvider>.Bind(IGameStatsStateProvider service) => SubscribeTo(service);

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<IGameStatsStateProvider>.Unbind(IGameStatsStateProvider service) => UnsubscribeFrom(service);

		/// <summary>
		/// A static constructor runs once per type before first use, so InitialStatAggregationTask
		/// is handed to ConsumeSamplesPhase.After a single time.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static AggregateStatState()
		{
			SimEvents.ConsumeSamplesPhase.After(InitialStatAggregationTask);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void ISetUp.SetUp() => RegisterStats();

		[MethodImpl(MethodImplOptions.NoInlining)]
		void ISetUp.TearDown() => UnregisterStats();

		[MethodImpl(MethodImplOptions.NoInlining)]
		public sealed override Real GetValue()
		{
			return simContext.Service<AggregateStatUpdater>().GetValue();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public sealed override Real GetValueForPlayer(int playerSlotIndex)
		{
			return simContext.Service<AggregateStatUpdater>().GetValueForPlayer(playerSlotIndex);
		}
	}
}
