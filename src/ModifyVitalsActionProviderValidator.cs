/*
 * Allows CanKill only on a vitals action whose operation is Damage.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;

	public class ModifyVitalsActionProviderValidator : AttributeValidatorBase<ModifyVitalsActionProvider>
	{
		private const string kCanKillSetForNonDamageOperator = "CanKill should not be set when Operation is not VitalsOperator.Damage";

		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , ModifyVitalsActionProvider obj )
		{
			// Every operator other than Damage fails when CanKill is set. With CanKill off, any
			// operator passes.
			if ( obj.Opperation != ModifyVitalsActionProvider.VitalsOperator.Damage && obj.CanKill )
			{
				return ValidationResult.Fail( kCanKillSetForNonDamageOperator );
			}

			return ValidationResult.Pass;
		}
	}
}
