/*
 * Requires the projectile blueprint used by a create-projectile action to carry a
 * ProjectileElement and no TargetingElement.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;

	public class CreateProjectileActionProviderValidator : AttributeValidatorBase<CreateProjectileActionProvider>
	{
		private const string kMissingProjectileAttributes = "You cannot have a projectile EntityBlueprint with no ProjectileAttributes in CreateProjectileAction.";
		private const string kHasTargetingAttributes = "You cannot have a projectile EntityBlueprint with TargetingAttributes in CreateProjectileAction.";

		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , CreateProjectileActionProvider obj )
		{
			// This check runs first, so a blueprint lacking a ProjectileElement reports only that
			// failure, even if it also has a TargetingElement.
			if ( !obj.Projectile.Reference.HasElement<ProjectileElement>() )
			{
				return ValidationResult.Fail( kMissingProjectileAttributes );
			}

			if ( obj.Projectile.Reference.HasElement<TargetingElement>() )
			{
				return ValidationResult.Fail( kHasTargetingAttributes );
			}

			return ValidationResult.Pass;
		}
	}
}
