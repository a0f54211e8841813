/*
 * Builds an entity's trigger volumes from its blueprint element. CreateInitializer captures the
 * event broadcaster and requirement validator in an EntityInitializer. Initializer casts the
 * element, stops if a resolved requirement fails, adds a TriggerVolumeComponent, and fills it with
 * one TriggerVolume per descriptor. Enter and exit actions become pooled delegates bound to the
 * entity and broadcaster, or null when a side has no action.
 */
using Carbon.Core;
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Logging;
using Carbon.Attributes;
using Carbon.Core.Numerics;
using Carbon.Simulation.Data;
using Carbon.Simulation.Delegates;

namespace Carbon.Simulation
{
	public sealed class TriggerVolumeInitializer
	{

		public static void Initializer(IEventBroadcaster eventBroadcaster, Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint, RequirementValidator<Sim> requirementValidator)
		{
			// The cast throws if the element is not a TriggerVolumesAttributes.
			var triggerVolumeAttributes = (TriggerVolumesAttributes)attributes;
			// With no requirement the check is skipped and the volumes are always built.
			var requirementAttribute = triggerVolumeAttributes.Requirement?.Resolved;
			if (requirementAttribute != null && !RequirementHelper<Sim>.CheckRequirements(requirementValidator, new RequirementContext<Sim>(entity), requirementAttribute))
			{
				return;
			}

			// The component is added before the loop, so an element with no descriptors still
			// leaves an empty component.
			var component = entity.AddComponent(TriggerVolumeComponent.Reserve());
			// Each descriptor becomes one volume; its enter and exit actions run on the entity
			// that enters or leaves it.
			foreach (TriggerVolumeDescriptor descriptor in triggerVolumeAttributes.TriggerVolumes)
			{
				var name = descriptor.Name;
				var heightConstraint = descriptor.HeightConstraints;
				// Radius is set through its property so RadiusSquared is filled; Filter is not set
				// and stays null.
				var triggerVolume = new TriggerVolume()
				{
					CurrentFrameTriggeringEntities = new Core.Collections.Collection<Entity<Sim>>(50),
					LastFrameTriggeringEntities = new Core.Collections.Collection<Entity<Sim>>(50),
					Name = name,
					Radius = descriptor.Radius,
					HeightConstraint = heightConstraint,
					OnEntered = GetActionDelegate(entity, descriptor.OnTriggerVolumeEntered?.Resolved, eventBroadcaster),
					OnExited = GetActionDelegate(entity, descriptor.OnTriggerVolumeExited?.Resolved, eventBroadcaster),
					TriggerOnce = descriptor.TriggerOnce,
				};
				component.ActiveTriggerVolumes.Add(triggerVolume);
			}
		}

		/// <summary>
		/// No delegate for a volume side without an action.
		/// </summary>
		private static IParameterizedActionDelegate<Entity<Sim>> GetActionDelegate(Entity<Sim> entity, ActionProviderBase action, IEventBroadcaster eventBroadcaster)
		{
			if (action == null)
			{
				return null;
			}

			// The delegate is initialized with the volume's owning entity, the resolved action and
			// the broadcaster.
			return new DelegatePoolService().GetDelegate<TriggerVolumeEntitiesModifiedRequirementDelegate>().Initialize(entity, action, eventBroadcaster);
		}

		public static EntityInitializer<Sim> CreateInitializer(IEventBroadcaster eventBroadcaster, RequirementValidator<Sim> requirementValidator)
		{
			// The blueprint argument is passed through unchanged along with the captured services.
			return (entity, attributes, entityBlueprint) => Initializer(eventBroadcaster, entity, attributes, entityBlueprint, requirementValidator);
		}
	}
}
