/*
 * Accepts an attack behaviour-tree node only when its ability reference points at the
 * AttackAbility type.
 */
namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;

    using Carbon.Attributes;
    using Carbon.Core;
    using Carbon.Simulation.BehaviourTree;
    using Carbon.Simulation.Data;

    public sealed class AIAttackNodeAttributesValidator : AttributeValidatorBase<AIAttackNodeAttributes>
    {
        private const string kAbility = "Behaviour Tree Move Node doesn't seems to use an Attack ability, please only use Attack abilities for this Behaviour Tree Node.";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, AIAttackNodeAttributes obj)
        {
            // Type equality is tested rather than assignability, so a type derived from
            // AttackAbility is rejected here as well.
            if (obj.AttackAbility.ReferencedType != typeof(AttackAbility))
            {
                return ValidationResult.Fail(kAbility);
            }

            return ValidationResult.Pass;
        }
    }
}
