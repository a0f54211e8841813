/*
 * Kinds of event that scripts can hook, numbered upward without explicit values after EveryFrame
 * at zero, so inserting a member in the middle renumbers every member after it.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.ScriptModules
{
    public enum ScriptEventTypes
    {
        /// <summary>
        /// EveryFrame is zero, so it is also the value of an unset ScriptEventTypes.
        /// </summary>
        EveryFrame = 0,
        SetupComplete,
        TriggerVolumeChanged,
        ActionExecuted,
        CommanderOwnershipChanged,
        EntityLifetimeChanged,
        TransactionApplied,
        ProductionComplete,
        TechModified,
        VisibilityChanged,
        NISStateChangedEvent,
        PowerupPickedUp,
        NISCustomEvent,
        AIGroupStateChangedEvent,
        AIGroupMovementEvent,
        StatusEffectTrigger,
        AbilityStateChanged,
        TargetNominationChanged,
        PlayerLeftMatchEvent,
        /// <summary>
        /// Once the level's scripts have run and the simulation is ready.
        /// </summary>
        ScriptsReady
    }
}
