/*
 * Matches the presence of a target finder to the ordered ability's target input: an ability with
 * NoTarget must not have one, and every other input type must.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;

	public sealed class IssueAbilityOrderActionProviderValidator : AttributeValidatorBase<IssueAbilityOrderActionProvider>
	{
		private const string kNonTargetedAbilityWithTargetFinder =
			"The ability {0} has NoTarget as the TargetInput. No need to add a TargetFinderAttributes";

		private const string kTargetedAbilityWithoutTargetFinder =
			"The ability {0} needs targets but no TargetFinderAttributes was provided";

		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , IssueAbilityOrderActionProvider obj )
		{
			var abilityAttributes = obj.Ability.Reference;

			// Any TargetInput except NoTarget takes the else branch, so each other input type also
			// requires a finder.
			if ( abilityAttributes.TargetInput == AbilityTargetInputType.NoTarget )
			{
				if ( obj.TargetFinder.Reference != null )
				{
					// Both failure messages format obj.Ability, the reference, not the resolved
					// ability object.
					return ValidationResult.Fail( string.Format( kNonTargetedAbilityWithTargetFinder , obj.Ability ) );
				}
			}
			else
			{
				if ( obj.TargetFinder.Reference == null )
				{
					return ValidationResult.Fail( string.Format( kTargetedAbilityWithoutTargetFinder , obj.Ability ) );
				}
			}

			return ValidationResult.Pass;
		}
	}
}
