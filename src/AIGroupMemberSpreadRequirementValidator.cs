/*
 * Validator for AIGroupMemberSpreadRequirement that rejects nothing.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;

	using Data;


	public sealed class AIGroupMemberSpreadRequirementValidator : AttributeValidatorBase<AIGroupMemberSpreadRequirement>
	{
		/// <summary>
		/// Every instance passes, whatever its property values are.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , AIGroupMemberSpreadRequirement obj )
		{
			return ValidationResult.Pass;
		}
	}
}
