namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;

	/// <summary>
	/// A global status may not use the displacement action as its action.
	/// </summary>
	public sealed class GlobalStatusAttributesValidator : AttributeValidatorBase<GlobalStatusAttributes>
	{
		private const string kDisplacementStatusActionIsStateless = "Displacement status action must be a stateful action.";

		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , GlobalStatusAttributes obj )
		{
			// The cast yields null if the provider is not stateless, so only stateless providers reach
			// the type test.
			StatelessActionProvider actionProvider = obj.ActionProvider.Reference as StatelessActionProvider;

			if ( actionProvider is DisplaceEntityActionProvider )
			{
				return ValidationResult.Fail(
					kDisplacementStatusActionIsStateless
				);
			}

			return ValidationResult.Pass;
		}
	}
}
