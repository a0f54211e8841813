/*
 * Checks a jump action's event window and its event trigger actions, failing on the first problem
 * found.
 */
namespace Carbon.Simulation
{
	using System;
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;

	public class JumpActionProviderValidator : AttributeValidatorBase<JumpActionProvider>
	{
		private const string kStartGreaterEqualToStop = "The StartEventID and StopEventID are equal or the StartEventID is occurring after the StopEventID in JumpAction life cycle";
		private const string kStatefulEventTriggerActionIsStatelessFormat = "We only support stateful actions for jump event triggers but the action {0} is stateless";

		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , JumpActionProvider obj )
		{
			// The start must come strictly before the stop, so start 3 with stop 3 fails, as does
			// start 4 with stop 3.
			if ( obj.StartEventID >= obj.StopEventID )
			{
				return ValidationResult.Fail( kStartGreaterEqualToStop );
			}

			foreach ( var eventTrigger in obj.EventTriggers )
			{
				// Only Stateless actions are rejected, and the first stateless trigger is reported
				// by its referenced type.
				if ( eventTrigger.Action.Reference.ActionType == ActionType.Stateless )
				{
					return ValidationResult.Fail( string.Format( kStatefulEventTriggerActionIsStatelessFormat , eventTrigger.Action.ReferencedType ) );
				}
			}

			return ValidationResult.Pass;
		}
	}
}
