/*
 * Rejects a tags definition whose BaseTags list repeats a tag.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;

	public sealed class TagsAttributesValidator : AttributeValidatorBase<TagsAttributes>
	{
		private const string kDuplicate = "Duplicate tags found in base tag list.";

		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase db , TagsAttributes obj )
		{
			// A null BaseTags array counts as having no duplicates and passes.
			if ( obj.BaseTags.HasDuplicateTags() )
			{
				return ValidationResult.Fail( kDuplicate );
			}

			return ValidationResult.Pass;
		}
	}
}
