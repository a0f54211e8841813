using System.Runtime.CompilerServices;
using Carbon.Core.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
	/// <summary>
	/// Builds capturable components from blueprint attributes by posting an event, so the component
	/// is only created when the processor handles that event.
	/// </summary>
	public sealed class CapturableInitializer
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void Initializer( Entity< Sim > entity, RequirementValidator< Sim > requirementValidator, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint, IEventBroadcaster eventBroadcaster )
		{
			Real captureTime;
			Real captureReversalTime;
			Real decayTime;
			bool deactivateOnCapture;
			string onCaptureAction;
			string onShutdown;

			// Blueprints that fail the requirement check get no capture behaviour at all.
			if ( requirementValidator.Run( entityBlueprint ) )
			{
				// Missing timings default to 1 second, so the progress ratio never divides by
				// zero.
				if ( !Attributes.TryReadReal( attributes,       "captureTime",        out captureTime ) ) captureTime = 1;
				if ( !Attributes.TryReadReal( attributes,       "captureReversalTime", out captureReversalTime ) ) captureReversalTime = 1;
				if ( !Attributes.TryReadReal( attributes,       "decayTime",           out decayTime ) ) decayTime = 1;
				if ( !Attributes.TryReadBool( attributes,       "deactivateOnCapture", out deactivateOnCapture ) ) deactivateOnCapture = false;
				// When the attribute is missing this leaves null, and the add handler asserts that
				// the action strings are not null.
				if ( !attributes.TryGetAttribute( "onCapture",  out onCaptureAction ) ) onCaptureAction = null;
				if ( !attributes.TryGetAttribute( "onShutdown", out onShutdown ) ) onShutdown = null;

				AddCapturableEvent.PostEvent(

					eventBroadcaster,

					entity,

					captureTime,
					captureReversalTime,
					decayTime,
					deactivateOnCapture,
					Entity< Sim >.sNull,
					"blueprint:" + entityBlueprint.Name,
					onCaptureAction,
					onShutdown
				);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static EntityInitializer< Sim > CreateInitializer( IEventBroadcaster eventBroadcaster, RequirementValidator< Sim > requirementValidator )
		{
			return ( entity, attributes, entityBlueprint ) => Initializer( entity, requirementValidator, attributes, entityBlueprint, eventBroadcaster );
		}
	}
}
