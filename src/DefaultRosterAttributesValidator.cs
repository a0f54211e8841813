/*
 * Rejects a default roster whose Items array is empty.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;

	public sealed class DefaultRosterAttributesValidator : AttributeValidatorBase<DefaultRosterAttributes>
	{
		private const string kZeroSize = "No roster items found!";

		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , DefaultRosterAttributes obj )
		{
			// Length is never negative, so this catches only the empty case; the contents of a
			// non-empty array are not examined.
			if ( obj.Items.Length <= 0 )
			{
				return ValidationResult.Fail( kZeroSize );
			}

			return ValidationResult.Pass;
		}
	}
}
