/*
 * Designer data for an action that runs another action when an entity is killed. Per its property
 * descriptions, the trigger is filtered by two diplomacy states, measured against the principal
 * entity: one for the killer and one for the dying entity. CreateAction hands this provider to an
 * EntityKilledEventTriggerAction, which carries the wrapped action reference and both filters.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class EntityKilledEventTriggerActionProvider : ActionProviderBase
    {
        /// <summary>
        /// Holds a reference to another provider rather than an action. The triggered action comes
        /// from whatever that provider creates.
        /// </summary>
        private Reference<ActionProviderBase> actionOnTrigger;
        [PropertyMetadata(true, "Action On Trigger", "Action Settings",
            "The action to run when the triggering condition is met.")]
        [RequiredReference]
        public Reference<ActionProviderBase> ActionOnTrigger
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.actionOnTrigger;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.actionOnTrigger = value;
        }

        /// <summary>
        /// The two filters are independent: this one applies to the killing entity. The killed
        /// entity has its own filter below, and each is read relative to the principal entity.
        /// </summary>
        private DiplomacyState killerEntityDiplomacyState;
        [PropertyMetadata(true, "Killer Diplomacy State", "Action Settings",
            "Only trigger if the killing entity has this diplomacy state with respect to the principal entity")]
        public DiplomacyState KillerEntityDiplomacyState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.killerEntityDiplomacyState;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.killerEntityDiplomacyState = value;
        }

        private DiplomacyState killedEntityDiplomacyState;
        [PropertyMetadata(true, "Killed Diplomacy State", "Action Settings",
            "Only trigger if the dying entity has this diplomacy state with respect to the principal entity")]
        public DiplomacyState KilledEntityDiplomacyState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.killedEntityDiplomacyState;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.killedEntityDiplomacyState = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            // The action receives this provider, so it reads the trigger target and both diplomacy
            // filters from here.
            return new EntityKilledEventTriggerAction(this);
        }
    }
}
