/*
 * Keeps track of heat map entities in two lookups: groups of maps keyed by the Type used as a heat
 * map ID, and single maps keyed by their attributes object. It declares a stack pool for those
 * groups, sized by static settings, and takes part in setup and teardown through ISetUp.
 */
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using System;
using System.Collections.Generic;

namespace Carbon.Simulation
{
	public sealed class HeatMapService<TEntity> : ISetUp
		where TEntity : EntityType
	{
		private static int kPoolSize;
		private static int kGrowthSize;
		private static int kInitialCapacity;

		/// <summary>
		/// Static fields of a generic class exist once per closed type, so these values are shared
		/// by every service with the same TEntity rather than by all services.
		/// </summary>
		static HeatMapService()
		{
			kPoolSize = 100;
			kGrowthSize = 10;
			kInitialCapacity = 1000;
		}

		private StackPool<HeatMapEntities<TEntity>> mHeatMapEntitiesPool;

		private readonly Dictionary<Type, HeatMapEntities<TEntity>> mHeatMapEntities;
		private readonly Dictionary<HeatMapAttributesBase, Entity<TEntity>> mAttributesToMaps;

		public HeatMapService()
		{
			mHeatMapEntities = new Dictionary<Type, HeatMapEntities<TEntity>>();
			mAttributesToMaps = new Dictionary<HeatMapAttributesBase, Entity<TEntity>>();
		}

		private static HeatMapEntities<TEntity> CreateHeatMapEntities()
		{
			HeatMapEntities<TEntity> heatMapEntities = new HeatMapEntities<TEntity>();
			return heatMapEntities;
		}

		public void AddHeatMap<TComponent>(Entity<TEntity> heatMap, TComponent heatMapComponent, HeatMapAttributesBase heatAttributes)
			where TComponent : HeatMapComponentBase<TEntity, TComponent>, new()
		{
		}

		public void RemoveHeatMap<TComponent>(Entity<TEntity> heatMap, TComponent heatMapComponent, HeatMapAttributesBase heatAttributes)
			where TComponent : HeatMapComponentBase<TEntity, TComponent>, new()
		{
		}

		/// <summary>
		/// Returns false with a null out value when no group is registered for the ID; a null id
		/// throws, as with any Dictionary key.
		/// </summary>
		public bool TryGetHeatMaps(Type id, out HeatMapEntities<TEntity> heatMapEntities)
		{
			return mHeatMapEntities.TryGetValue(id, out heatMapEntities);
		}

		public bool TryGetHeatMap(HeatMapAttributesBase attributes, out Entity<TEntity> heatMap)
		{
			return mAttributesToMaps.TryGetValue(attributes, out heatMap);
		}

		#region Interface Linkups
		void ISetUp.SetUp()
		{
		}

		void ISetUp.TearDown()
		{
		}
		#endregion for interface
	}
}
