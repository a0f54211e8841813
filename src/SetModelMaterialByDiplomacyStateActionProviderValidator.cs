/*
 * Validator for SetModelMaterialByDiplomacyStateActionProvider that never fails.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;

	public sealed class SetModelMaterialByDiplomacyStateActionProviderValidator :
		AttributeValidatorBase<SetModelMaterialByDiplomacyStateActionProvider>
	{
		/// <summary>
		/// Every instance passes, whatever its property values.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , SetModelMaterialByDiplomacyStateActionProvider obj )
		{
			return ValidationResult.Pass;
		}
	}
}
