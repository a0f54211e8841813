/*
 * Computes a stat whose value is combined from other stat states by one shared
 * AggregateStatCalculator. Once IGameStatsStateProvider is bound, SetUp looks up each configured
 * stat by ID and pairs it with its entry attributes. GetValue and GetValueForPlayer then pass that
 * list and DefaultValue to the calculator. TearDown empties the list, so values only reflect the
 * sources after SetUp has run again.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;

namespace Carbon.Simulation
{
	public sealed class AggregateStatState: StatStateBase<AggregateStatAttributes>, ISetUp, IUse<IGameStatsStateProvider>
	{
		#region Static Methods

		/// <summary>
		/// Every AggregateStatState shares this single calculator, which the static constructor
		/// creates.
		/// </summary>
		private static readonly AggregateStatCalculator sCalculator;

		#endregion

		#region Public Methods

		public AggregateStatState(AggregateStatAttributes attributes) : base(attributes)
		{
			// The capacity matches the configured stat count, but entries are only added in SetUp.
			mStats = new Collection<AggregateStatEntry>(attributes.Stats.Length);
		}

		void IUse<IGameStatsStateProvider>.Bind(IGameStatsStateProvider service)
		{
			mGameStatsStateProvider = service;
		}

		void IUse<IGameStatsStateProvider>.Unbind(IGameStatsStateProvider service)
		{
			mGameStatsStateProvider = null;
		}

		void ISetUp.SetUp()
		{
			foreach (AggregateStatAttributesEntry statEntryAttributes in mAttributes.Stats)
			{
				StatAttributesBase statAttributes = statEntryAttributes.Stat.Data;
				// SetUp needs the provider, so Bind has to run first. The entry is added whether
				// or not the lookup succeeds, using whatever the out parameter holds.
				mGameStatsStateProvider.TryGetStatState(statAttributes.ID, out StatStateBase statState);
				mStats.Add(new AggregateStatEntry(statState, statEntryAttributes));
			}
		}

		void ISetUp.TearDown()
		{
			mStats.Clear();
		}

		public sealed override Real GetValue()
		{
			// DefaultValue is passed to the calculator along with the entries. The updater
			// counterpart passes zero instead.
			return sCalculator.Calculate(mStats, DefaultValue);
		}

		public sealed override Real GetValueForPlayer(int playerSlotIndex)
		{
			return sCalculator.CalculateForPlayer(mStats, playerSlotIndex, DefaultValue);
		}

		#endregion

		#region Static Constructor
		static AggregateStatState()
		{
			sCalculator = new AggregateStatCalculator();
		}

		#endregion
		
		#region Protected Members

		protected readonly Collection<AggregateStatEntry> mStats;
		
		#endregion

		#region Private Members
		
		private IGameStatsStateProvider mGameStatsStateProvider;
		
		#endregion
	}
}
