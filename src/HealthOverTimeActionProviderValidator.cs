/*
 * Forbids a nonzero Duration when IntervalLength is below 0.1.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;

	public class HealthOverTimeActionProviderValidator : AttributeValidatorBase<HealthOverTimeActionProvider>
	{
		private const string kZeroIntervalNonZeroDuration = "Duration must be set to 0 when IntervalLength is or close to 0.";

		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , HealthOverTimeActionProvider obj )
		{
			// For example, interval 0.05 with duration 2 fails and interval 0.05 with duration 0
			// passes. Intervals of 0.1 or more accept any duration.
			if ( obj.IntervalLength < (Carbon.Core.Numerics.Q64.Real)0.1 && obj.Duration != 0 )
			{
				return ValidationResult.Fail( kZeroIntervalNonZeroDuration );
			}

			return ValidationResult.Pass;
		}
	}
}
