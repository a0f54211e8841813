/*
 * Checks a displacement action's speed and offset distance: speed must reach a minimum, a negative
 * distance is allowed only in one configuration, and the distance may not be within 0.1 of zero.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;
	using Carbon.Core.Numerics.Q64;

	public class DisplaceEntityActionProviderValidator : AttributeValidatorBase<DisplaceEntityActionProvider>
	{
		/// <summary>
		/// Set to 0.1 in the static constructor; a speed exactly equal to it passes.
		/// </summary>
		private static readonly Real kMinimumSpeed;

		private const string kSpeedTooLow = "Displacement speed is too small or negative.";
		private const string kNegativeOffset = "Negative offset distance can only occur when the displacement is A) Pulling B) Relative To Origin and C) Pulling past caster is allowed.";
		private const string kTinyOffset = "Offset distance is too close to zero.";

		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , DisplaceEntityActionProvider obj )
		{
			if ( obj.Speed < kMinimumSpeed )
			{
				return ValidationResult.Fail( kSpeedTooLow );
			}

			if ( obj.Distance < 0 )
			{
				// A negative distance needs all three conditions: displacement relative to Origin,
				// PullPastCasterPosition on, and a PullPastCasterPositionDistance of zero or more.
				if ( !( ( obj.DisplacementRelativeToLocation == DisplaceEntityActionProvider.Location.Origin ) &&
						( obj.PullPastCasterPosition ) &&
						( obj.PullPastCasterPositionDistance >= 0 ) ) )
				{
					return ValidationResult.Fail( kNegativeOffset );
				}
			}

			// Both bounds are exclusive, so 0.05 and -0.05 fail while 0.1 and -0.1 pass.
			if ( obj.Distance < 0.1 && obj.Distance > -0.1 )
			{
				return ValidationResult.Fail( kTinyOffset );
			}

			return ValidationResult.Pass;
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		static DisplaceEntityActionProviderValidator()
		{
			kMinimumSpeed = 0.1f;
		}
	}
}
