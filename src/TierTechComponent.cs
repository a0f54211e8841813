/*
 * Pooled per-entity component that holds an entity's tier table (TierAttributes) and its tier
 * state. TierTechProcessor moves CurrentTier and IsUpgrading as tech is researched or removed.
 */
namespace Carbon.Simulation
{
	using Carbon.Core;
	using Carbon.Core.Entities;
	using Carbon.Core.ObjectPooling;
	using Carbon.Core.Pooling;
	using Carbon.Core.Profiling;
	using Carbon.Core.Reflection.Fields;
	using Carbon.Simulation.Data;
	using System.Runtime.CompilerServices;

	public sealed class TierTechComponent<TEntity> : PooledComponentBase<TEntity, TierTechComponent<TEntity>> where TEntity : EntityType
	{
		/// <summary>
		/// Set only through Reserve and cleared on release, so a reused component never keeps
		/// another entity's tier table.
		/// </summary>
		private TierTechAttributes mTierTechAttributes;

		/// <summary>
		/// Stays null until the processor assigns a tier. While it is null, the checksum records
		/// -1.
		/// </summary>
		public TierTech CurrentTier;

		/// <summary>
		/// True while a tier's tech is still in production. While set, an Add skips the search for
		/// a higher satisfied tier.
		/// </summary>
		public bool IsUpgrading;

		/// <summary>
		/// The roster tier of the entity and the tech type of its next tier (none: null), as the AI's
		/// infrastructure reads them.
		/// </summary>
		public int Tier;

		public TierTechType TierTechType;

		public TierTechAttributes TierAttributes
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mTierTechAttributes;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				mTierTechAttributes = value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TierTechComponent<TEntity> Reserve(TierTechAttributes tierTechAttributes)
		{
			CarbonProfiler.BeginSample("TierTechComponent.Reserve");

			var component = PooledComponentBase<TEntity, TierTechComponent<TEntity>>.Reserve();
			
			component.TierAttributes = tierTechAttributes;

			CarbonProfiler.EndSample();

			return component;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnPoolObjectReleased()
		{
			CarbonProfiler.BeginSample("TierTechComponent.OnPoolObjectReleased");

			TierAttributes = null;

			CarbonProfiler.EndSample();
		}
	}
}
