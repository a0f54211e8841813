/*
 * Rejects an activation setup that turns on the maximum-activation limit with a limit of zero or
 * below.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;

	public class EntityActivationAttributesValidator : AttributeValidatorBase<EntityActivationAttributes>
	{
		private const string kMaximumActivationsNonPositive = "When using a maximum number of activations, the maximum activations must be greater than zero";

		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , EntityActivationAttributes obj )
		{
			// With UseMaximumActivations off, MaximumActivations is ignored and any value passes.
			if ( obj.UseMaximumActivations && obj.MaximumActivations <= 0 )
			{
				// For example, MaximumActivations 0 with UseMaximumActivations on fails here,
				// while 1 is the smallest limit accepted.
				return ValidationResult.Fail(
					kMaximumActivationsNonPositive
				);
			}

			return ValidationResult.Pass;
		}
	}
}
