/*
 * Limits AI build order entries to abilities whose referenced type is exactly ProduceAbility.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;

	public sealed class AIBuildOrderAttributesValidator : AttributeValidatorBase<AIBuildOrderAttributes>
	{
		private const string kProduceAbility = "AI Build Order should only be used to define building construction or tech production.";

		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , AIBuildOrderAttributes obj )
		{
			// The types are compared for equality, so a subclass of ProduceAbility fails just as
			// an unrelated ability does.
			if ( obj.AbilityToExecute.ReferencedType != typeof( ProduceAbility ) )
			{
				return ValidationResult.Fail( kProduceAbility );
			}

			return ValidationResult.Pass;
		}
	}
}
