/*
 * Rejects a tag collection whose Tags array contains a tag more than once.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;

	public sealed class TagCollectionAttributesValidator : AttributeValidatorBase<TagCollectionAttributes>
	{
		private const string kDuplicate = "Duplicate tags found in Tag Collection.";

		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase db , TagCollectionAttributes obj )
		{
			// HasDuplicateTags returns false for a null array, so a collection without tags
			// passes.
			if ( obj.Tags.HasDuplicateTags() )
			{
				return ValidationResult.Fail( kDuplicate );
			}

			return ValidationResult.Pass;
		}
	}
}
