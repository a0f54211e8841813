using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Logging;
using Carbon.Attributes;
using Carbon.Core.Numerics;

namespace Carbon.Simulation
{
	public sealed class TriggerVolumeInitializer
	{

		/// <summary>
		/// Adds a trigger volume only when the blueprint's requirement passes. If the requirement
		/// fails, the entity gets no TriggerVolumeComponent at all.
		/// </summary>
		public static void Initializer(IEventBroadcaster eventBroadcaster, Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint, SimRequirementValidator requirementValidator)
		{
			var triggerVolumeAttributes = (TriggerVolumeElement)attributes;
			var requirementAttribute = triggerVolumeAttributes.Attributes.GetSafe<CommonRequirementAttribute>();
			if (!requirementValidator.Validate(requirementAttribute))
			{
				return;
			}

			var component = entity.AddComponent<TriggerVolumeComponent>();
			// Name and radius use Get, so they are required attributes. Height constraint uses
			// GetSafe, so it is optional.
			var name = triggerVolumeAttributes.Attributes.Get<TriggerVolumeNameAttribute>().Value;
			var heightConstraint = triggerVolumeAttributes.Attributes.GetSafe<HeightConstraintAttribute>().Value;
			var triggerVolume = new TriggerVolume()
			{
				CurrentFrameTriggeringEntities = new Core.Collections.Collection<Entity<Sim>>(50),
				LastFrameTriggeringEntities = new Core.Collections.Collection<Entity<Sim>>(50),
				Name = name,
				Radius = triggerVolumeAttributes.Attributes.Get<TriggerVolumeRadiusAttribute>().Value,
				HeightConstraint = heightConstraint
			};
			component.ActiveTriggerVolumes.Add(triggerVolume);
		}


	}
}
