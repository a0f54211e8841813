/*
 * Checks a behaviour-tree move node in two steps: an unused offset must be zero, and the ability
 * must be exactly the MoveAbility type.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Core.Numerics;
	using Carbon.Core.Numerics.Q64;
	using Carbon.Simulation.BehaviourTree;
	using Carbon.Simulation.Data;

	public sealed class AIMoveNodeAttributesValidator : AttributeValidatorBase<AIMoveNodeAttributes>
	{
		private const string kDefaultOffset = "Behaviour Tree Move Node Offset should be set to (x: 0, y: 0) if not used.";
		private const string kAbility = "Behaviour Tree Move Node doesn't seems to use a Move ability, please only use Move abilities for this Behaviour Tree Node.";

		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , AIMoveNodeAttributes obj )
		{
			// The offset counts as unused when UsePredictedPosition is off, so only then must its
			// Default be (0, 0). With prediction on, any offset passes.
			if ( !obj.UsePredictedPosition )
			{
				if ( obj.Offset.Default != Vector2.Zero )
				{
					return ValidationResult.Fail( kDefaultOffset );
				}
			}

			// Exact type equality is tested, so a type derived from MoveAbility is rejected too.
			if ( obj.MoveAbility.ReferencedType != typeof( MoveAbility ) )
			{
				return ValidationResult.Fail( kAbility );
			}

			return ValidationResult.Pass;
		}
	}
}
