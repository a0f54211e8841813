/*
 * Fails a behaviour-tree execution node whose Attributes reference holds the invalid Suid.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.BehaviourTree;
	using Carbon.Simulation.Data;

	public sealed class AIExecuteBehaviourTreeNodeAttributesValidator : AttributeValidatorBase<AIExecuteBehaviourTreeNodeAttributes>
	{
		private const string kSetSource = "No valid source for the behaviour tree was set, please set one.";

		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , AIExecuteBehaviourTreeNodeAttributes obj )
		{
			// Only the Suid is checked here; the object it refers to is not inspected.
			if ( obj.Attributes.ReferenceSuid == Suid.Invalid )
			{
				return ValidationResult.Fail( kSetSource );
			}

			return ValidationResult.Pass;
		}
	}
}
