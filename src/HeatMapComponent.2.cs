using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Utility;
using System;

namespace Carbon.Simulation
{
	public class HeatMapComponent : HeatMapComponentBase<Sim, HeatMapComponent>
	{
		/// <summary>
		/// Applies the attributes to the newly reserved map after the reserved callback runs. The
		/// created event and the return value both take the last entry, so the pool must not be
		/// empty at that point.
		/// </summary>
		public static HeatMapComponent Reserve(Name name, Type ID, HeatMapAttributes attributes, GridRect gridRect)
		{
			e_OnComponentReserved.Invoke(name, ID, attributes, gridRect);
			kHeatMapComponentPool[kHeatMapComponentPool.Count - 1]
				.GetComponent<HeatMapComponent>().ApplyAttributeSettings(attributes);

			var heatMapEv = HeatMapCreatedEvent.GetEvent(kHeatMapComponentPool[kHeatMapComponentPool.Count - 1], name, ID, attributes, gridRect);
			Event<HeatMapCreatedEvent>.SendEvent(heatMapEv);
			
			return kHeatMapComponentPool[kHeatMapComponentPool.Count - 1].GetComponent<HeatMapComponent>();
		}

		protected override void OnPoolObjectReleased()
		{
			e_OnComponentReleased.Invoke(mName, mID);

			// Releasing one component destroys and removes only this component's heat-map entity.
			int index = kHeatMapComponentPool.FindIndex(e => e.GetComponent<HeatMapComponent>() == this);
			if (index >= 0)
			{
				kHeatMapComponentPool[index].Destroy();
				kHeatMapComponentPool.RemoveAt(index);
			}
			base.OnPoolObjectReleased();
		}
	}
}
