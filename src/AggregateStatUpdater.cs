/*
 * Simulation-side twin of AggregateStatState that combines stat updaters instead of stat states.
 * After GameStatsUpdaterServiceBase is bound, SetUp looks up each configured stat's updater by ID
 * and wraps it in an AggregateStatEntry. The values come from a calculator shared by all
 * instances, with zero as the fallback. TearDown clears the entries, and IsDirty always reports
 * false.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;

namespace Carbon.Simulation
{
	public sealed class AggregateStatUpdater: StatUpdaterBase<AggregateStatAttributes>, ISetUp, IUse<GameStatsUpdaterServiceBase>
	{
		#region Static Methods

		private static readonly AggregateStatCalculator sCalculator;

		#endregion

		#region Public Methods

		public AggregateStatUpdater(AggregateStatAttributes attributes) : base(attributes)
		{
			// The list is pre-sized to the number of configured stats and stays empty until SetUp.
			mStats = new Collection<AggregateStatEntry>(attributes.Stats.Length);
		}

		void IUse<GameStatsUpdaterServiceBase>.Bind(GameStatsUpdaterServiceBase service)
		{
			mGameStatsUpdaterService = service;
		}

		void IUse<GameStatsUpdaterServiceBase>.Unbind(GameStatsUpdaterServiceBase service)
		{
			mGameStatsUpdaterService = null;
		}

		void ISetUp.SetUp()
		{
			foreach (AggregateStatAttributesEntry statEntryAttributes in mAttributes.Stats)
			{
				StatAttributesBase statAttributes = statEntryAttributes.Stat.Data;
				// The entry is added even when TryGetStatUpdater fails, carrying whatever the out
				// parameter was set to.
				mGameStatsUpdaterService.TryGetStatUpdater(statAttributes.ID, out StatUpdaterBase statUpdater);
				mStats.Add(new AggregateStatEntry(statUpdater, statEntryAttributes));
			}
		}

		void ISetUp.TearDown()
		{
			mStats.Clear();
		}

		public sealed override bool IsDirty()
		{
			// Always false, because the updater holds no state of its own and computes its values
			// from its sources on demand.
			return false;
		}

		public sealed override Real GetValue()
		{
			// Real.Zero is the fallback here, whereas AggregateStatState uses DefaultValue.
			return sCalculator.Calculate(mStats, Real.Zero);
		}

		public sealed override Real GetValueForPlayer(int playerSlotIndex)
		{
			return sCalculator.CalculateForPlayer(mStats, playerSlotIndex, Real.Zero);
		}

		#endregion

		#region Static Constructor
		
		static AggregateStatUpdater()
		{
			sCalculator = new AggregateStatCalculator();
		}

		#endregion
		
		#region Protected Members

		protected readonly Collection<AggregateStatEntry> mStats;
		
		#endregion
		
		#region Private Members
		
		private GameStatsUpdaterServiceBase mGameStatsUpdaterService;
		
		#endregion
	}
}
