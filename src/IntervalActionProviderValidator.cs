/*
 * Accepts an interval action only when the action it wraps is stateful.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;

	public sealed class IntervalActionProviderValidator : AttributeValidatorBase<IntervalActionProvider>
	{
		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , IntervalActionProvider obj )
		{
			// Any ActionType other than Stateful fails, and the message embeds the wrapped
			// action's text.
			if ( obj.Action.Reference.ActionType != ActionType.Stateful )
			{
				return ValidationResult.Fail(
					string.Format( "IntervalActions only support stateful actions at the time of writing,s\tHowever the action is {0}" ,
						   obj.Action.Reference
					)
				);
			}

			return ValidationResult.Pass;
		}
	}
}
