/*
 * Attribute-defined action provider whose CreateAction returns an UnlockAllTechForRosterAction
 * bound to this provider.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Simulation.Data;
using Carbon.Core.Entities;
using Carbon.Core.Collections;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class UnlockAllTechForRosterActionProvider : ActionProviderBase
    {
        /// <summary>
        /// Initialize the UnlockAllTechForRosterActionProvider datastructure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UnlockAllTechForRosterActionProvider() : base() { }

        /// <summary>
        /// Create the action that unlocks all roster inaccessible tech when button is pressed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            // A new action is built on every call; passing this hands the action a reference to
            // the provider that created it.
            UnlockAllTechForRosterAction unlockAllTechForRosterAction = new UnlockAllTechForRosterAction(this);

            return unlockAllTechForRosterAction;
        }
    }
}
