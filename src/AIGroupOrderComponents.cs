using System.Runtime.CompilerServices;
using Carbon.Simulation.BehaviourTree;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// An AI group's current attack order: the kind of attack it orders.
    /// </summary>
    public sealed class AttackOrderComponent
    {
        public AbilityType Type;
    }

    /// <summary>
    /// An AI group's patrol order and its mine order: a group carrying either is left to that
    /// order by the group behaviour.
    /// </summary>
    public sealed class PatrolOrderComponent
    {
    }

    public sealed class MineOrderComponent
    {
    }

    /// <summary>
    /// The keys of a group's aggro list (the members whose attack activates on the group's
    /// target) and of its strafe list (the members selected to attack while they move).
    /// </summary>
    public sealed class AggroAbilityActivationMapComparer
    {
        public AIGroupAbilityActivationMap AbilityActivationMap => AggroAbilityActivationMapStrategy.Get(true).CreateAbilityActivationMap(AbilityType.Attack);
    }

    public sealed class StrafeAbilityActivationMapComparer
    {
        public AIGroupAbilityActivationMap AbilityActivationMap => new StrafeAbilityActivationMapStrategy().CreateAbilityActivationMap(AbilityType.Attack);
    }

    /// <summary>
    /// The tree a group member is busy running for an order.
    /// </summary>
    public sealed class OrderBusyComponent
    {
        public OrderBehaviourTree BehaviourTree;

        public sealed class OrderBehaviourTree
        {
            public BehaviourTreeType BehaviourTreeType;
        }
    }

    /// <summary>
    /// The ability a group member is ordered to use.
    /// </summary>
    public sealed class AbilityOrderComponent
    {
        public AbilityAttributes Ability;
    }

    /// <summary>
    /// Makes the activation map keys of a kind of group order (aggro or strafe): the key of an
    /// ability type for the order's activation criterion.
    /// </summary>
    public abstract class AbilityActivationMapStrategyBase
    {
        protected abstract ActivationCryteria Cryteria { get; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AIGroupAbilityActivationMap CreateAbilityActivationMap(AbilityType abilityType)
        {
            return new AIGroupAbilityActivationMap(abilityType, Cryteria);
        }
    }

    public sealed class AggroAbilityActivationMapStrategy : AbilityActivationMapStrategyBase
    {
        private static readonly AggroAbilityActivationMapStrategy sActivated = new AggroAbilityActivationMapStrategy(ActivationCryteria.Activated);
        private static readonly AggroAbilityActivationMapStrategy sSelected = new AggroAbilityActivationMapStrategy(ActivationCryteria.Selected);
        private readonly ActivationCryteria mCryteria;

        private AggroAbilityActivationMapStrategy(ActivationCryteria cryteria)
        {
            mCryteria = cryteria;
        }

        protected override ActivationCryteria Cryteria => mCryteria;

        /// <summary>
        /// The strategy for activated abilities (true) or selected ones (false).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AggroAbilityActivationMapStrategy Get(bool activated)
        {
            return activated ? sActivated : sSelected;
        }
    }

    public sealed class StrafeAbilityActivationMapStrategy : AbilityActivationMapStrategyBase
    {
        protected override ActivationCryteria Cryteria => ActivationCryteria.Selected;
    }
}
