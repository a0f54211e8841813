/*
 * Holds an entity's named trigger volumes. Each volume has a radius with its square kept
 * alongside, lists of the entities triggering it this frame and last frame, enter and exit
 * actions, a filter, a height constraint and a trigger-once flag.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public sealed class TriggerVolume
	{
		private const int kTriggeringEntitiesEstimate = 50;

		public Real Radius
		{
			get
			{
				return mRadius;
			}
			// Setting the radius recomputes RadiusSquared, so 3 gives 9; RadiusSquared has a
			// private setter and stays in step.
			set
			{
				mRadius = value;
				RadiusSquared = mRadius * mRadius;
			}
		}
		public Real RadiusSquared { get; private set; }
		public Collection<Entity<Sim>> CurrentFrameTriggeringEntities;
		public Collection<Entity<Sim>> LastFrameTriggeringEntities;
		private Real mRadius;
		public string Name;
		public IParameterizedActionDelegate<Entity<Sim>> OnEntered;
		public IParameterizedActionDelegate<Entity<Sim>> OnExited;
		public IParameterizedPredicateDelegate<Entity<Sim>> Filter;
		public HeightConstraint HeightConstraint;
		public bool TriggerOnce;
	}

	/// <summary>
	/// Volumes are looked up by their Name.
	/// </summary>
	public class TriggerVolumeCollection : KeyedCollection<string, TriggerVolume>
	{
		protected override string GetKeyForItem(TriggerVolume item)
		{
			return item.Name;
		}
	}

	public sealed class TriggerVolumeComponent : PooledComponentBase<Sim, TriggerVolumeComponent>
	{
		public readonly TriggerVolumeCollection ActiveTriggerVolumes = new TriggerVolumeCollection();
		public Rect SpatialGridRect;

		protected override void OnPoolObjectReleased()
		{
			// Each volume's lists are emptied and its name and delegates dropped before the
			// collection itself is cleared for reuse.
			foreach (var trigger in ActiveTriggerVolumes)
			{
				SpatialGridRect = Rect.Zero;
				trigger.CurrentFrameTriggeringEntities.Clear();
				trigger.LastFrameTriggeringEntities.Clear();
				// Going through the property also resets RadiusSquared to zero.
				trigger.Radius = Real.Zero;
				trigger.Name = null;
				trigger.OnEntered = null;
				trigger.OnExited = null;
				trigger.Filter = null;
			}
			ActiveTriggerVolumes.Clear();
		}
	}
}
