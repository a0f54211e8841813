/*
 * Rejects an ability package with an unset ability entry or with the same ability listed twice,
 * stopping at the first problem found.
 */
namespace Carbon.Simulation
{
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;

	public sealed class AbilityPackageAttributesValidator : AttributeValidatorBase<AbilityPackageAttributes>
	{
		private const string kNullAbility = "There is a null or empty ability entry";
		private const string kDuplicatedAbility = "The ability {0} is duplicated";

		/// <summary>
		/// One set is shared by every call and instance. It is created once in the static
		/// constructor and cleared at the start of each validation.
		/// </summary>
		private static HashSet<AbilityObjectBase> sAbilityScratchpad;

		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , AbilityPackageAttributes obj )
		{
			sAbilityScratchpad.Clear();
			foreach ( Carbon.Attributes.Reference<AbilityObjectBase> ability in obj.Abilities )
			{
				if ( ability.ReferenceSuid == Suid.Invalid )
				{
					return ValidationResult.Fail( kNullAbility );
				}
				// Add returns false for an ability already in the set, so for entries A, B, A the
				// third entry fails with A in the message.
				if ( !sAbilityScratchpad.Add( ability.Reference ) )
				{
					return ValidationResult.Fail( string.Format( kDuplicatedAbility , ability.Reference ) );
				}
			}

			return ValidationResult.Pass;
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		static AbilityPackageAttributesValidator()
		{
			sAbilityScratchpad = new HashSet<AbilityObjectBase>();
		}
	}
}
