/*
 * Validator for AbilityStateRequirement that never fails.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;


	public sealed class AbilityStateRequirementValidator : AttributeValidatorBase<AbilityStateRequirement>
	{
		/// <summary>
		/// Every instance passes, regardless of its property values.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , AbilityStateRequirement obj )
		{
			return ValidationResult.Pass;
		}
	}
}
