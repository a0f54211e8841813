/*
 * Designer data for an action that performs one of several actions at random. The candidates are
 * held as references to other providers, and the choice among them is made by the RandomAction
 * built here.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class RandomActionProvider : ActionProviderBase
    {
        /// <summary>
        /// Each entry refers to a provider, not an action, so the chosen entry's provider supplies
        /// the action.
        /// </summary>
        private Reference<ActionProviderBase>[] randomActions;

        [PropertyMetadata(true, "Random Actions", "Action Settings",
            "One of these actions will be performed at random")]
        public Reference<ActionProviderBase>[] RandomActions
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.randomActions;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.randomActions = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new RandomAction(this);
        }
    }
}
