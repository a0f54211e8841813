/*
 * Pooled external event announcing a new heat map: it carries the map entity, its name, the type
 * used as its ID, its attributes and the grid rectangle it covers. GetEvent stores the caller's
 * attributes object itself, while Clone gives the copy the result of cloning those attributes.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Maintenance;
using Carbon.Core.Services;
using System;

namespace Carbon.Simulation
{
	public sealed class HeatMapCreatedEvent : ExternalEvent<HeatMapCreatedEvent>
	{
		private Entity<Sim> mHeatMap;
		private Name mName;
		private Type mHeatMapID;
		private HeatMapAttributes mAttributes;
		private GridRect mGridRect;

		public Entity<Sim> HeatMap
		{
			get { return mHeatMap; }
			private set { mHeatMap = value; }
		}

		public Name Name
		{
			get { return mName; }
			private set { mName = value; }
		}

		public Type HeatMapID
		{
			get { return mHeatMapID; }
			private set { mHeatMapID = value; }
		}

		public HeatMapAttributes Attributes
		{
			get { return mAttributes; }
			private set { mAttributes = value; }
		}

		public GridRect GridRect
		{
			get { return mGridRect; }
			private set { mGridRect = value; }
		}

		static HeatMapCreatedEvent()
		{
		}

		/// <summary>
		/// Every field except the attributes is copied as is. The attributes are replaced by their
		/// own Clone result, so mAttributes must be non-null here or the call throws, and the as
		/// cast yields null if that result is not a HeatMapAttributes.
		/// </summary>
		public override HeatMapCreatedEvent Clone()
		{
			HeatMapCreatedEvent heatMapEvent = Pool.Acquire() as HeatMapCreatedEvent;
			heatMapEvent.mHeatMap = mHeatMap;
			heatMapEvent.mName = mName;
			heatMapEvent.mHeatMapID = mHeatMapID;
			heatMapEvent.mAttributes = mAttributes.Clone() as HeatMapAttributes;
			heatMapEvent.mGridRect = mGridRect;

			return heatMapEvent;
		}

		public static HeatMapCreatedEvent GetEvent(Entity<Sim> heatMap, Name name, Type heatMapID, HeatMapAttributes attributes, GridRect gridRect)
		{
			HeatMapCreatedEvent heatMapEvent = Pool.Acquire();
			heatMapEvent.mHeatMap = heatMap;
			heatMapEvent.mName = name;
			heatMapEvent.mHeatMapID = heatMapID;
			heatMapEvent.mAttributes = attributes;
			heatMapEvent.mGridRect = gridRect;
			return heatMapEvent;
		}

		protected override void OnEventReleased()
		{
		}
	}
}
