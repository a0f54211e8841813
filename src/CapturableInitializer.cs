/*
 * Builds the blueprint initializer that turns capturable attributes into two posted events: one
 * makes the processor add the component, and the other creates the entity's own trigger volume.
 * Both events carry the same name and the same enter and exit delegates, so entities crossing the
 * volume are reported back as influence changes on this capturable.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Carbon.Simulation.Delegates;

namespace Carbon.Simulation
{
	public sealed class CapturableInitializer
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void Initializer( Entity< Sim > entity, RequirementValidator< Sim > requirementValidator, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint, IEventBroadcaster eventBroadcaster )
		{
			var capturableAttributes = (CapturableAttributes)attributes;
			Real captureTime;
			Real captureReversalTime;
			Real decayTime;
			bool deactivateOnCapture;
			ActionProviderBase onCaptureAction;
			DelegatePoolService delegates = new DelegatePoolService();

			// Times that are not positive fall back to Real.One. For example, a CaptureTime of 0
			// becomes 1, so the states' elapsed/time divisions never divide by zero.
			captureTime = capturableAttributes.CaptureTime > 0 ? capturableAttributes.CaptureTime : Real.One;
			captureReversalTime = capturableAttributes.CaptureReversalTime > 0 ? capturableAttributes.CaptureReversalTime : Real.One;
			decayTime = capturableAttributes.DecayTime > 0 ? capturableAttributes.DecayTime : Real.One;
			deactivateOnCapture = capturableAttributes.DeactivateOnCapture;
			onCaptureAction = capturableAttributes.OnCaptureAction?.Resolved;

			// The capturable watches a trigger volume of its own: entities entering and leaving it
			// change who is capturing.
			string triggerVolumeName = "blueprint:" + entityBlueprint.Name;
			IParameterizedActionDelegate< Entity< Sim > > onEnter = delegates.GetDelegate< CapturableEntitiesModifiedDelegate >().Initialize( entity, entity, triggerVolumeName, eventBroadcaster, ModificationOperation.Add );
			IParameterizedActionDelegate< Entity< Sim > > onExit = delegates.GetDelegate< CapturableEntitiesModifiedDelegate >().Initialize( entity, entity, triggerVolumeName, eventBroadcaster, ModificationOperation.Remove );
			// No callback delegate is built when the blueprint has no capture action, so the
			// component then holds null.
			IUnparameterizedActionDelegate onCaptured = onCaptureAction == null ? null : delegates.GetDelegate< CapturableOnCapturedActionDelegate >().Initialize( entity, onCaptureAction, eventBroadcaster );

			// The entity is passed both as the capturable and as the trigger volume owner. The
			// processor's modified-entities handler acts only when those two match.
			eventBroadcaster.Post( AddCapturableEvent.GetEvent(

				entity,

				captureTime,
				captureReversalTime,
				decayTime,
				deactivateOnCapture,
				onCaptured,
				entity,
				triggerVolumeName,
				capturableAttributes.Radius,
				capturableAttributes.HeightConstraints,
				null,
				onEnter,
				onExit
			) );

			eventBroadcaster.Post( AddTriggerVolumeEvent.GetEvent( entity, triggerVolumeName, capturableAttributes.Radius, capturableAttributes.HeightConstraints, null, onEnter, onExit, false ) );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static EntityInitializer< Sim > CreateInitializer( IEventBroadcaster eventBroadcaster, RequirementValidator< Sim > requirementValidator )
		{
			// The closure captures the broadcaster and the validator, so each blueprint
			// initialization receives them without the caller passing them again.
			return ( entity, attributes, entityBlueprint ) => Initializer( entity, requirementValidator, attributes, entityBlueprint, eventBroadcaster );
		}
	}
}
