using System;

namespace Carbon.Simulation
{
    /// <summary>
    /// Base of triggers that keep state: their action runs when the state turns on and is undone
    /// when it turns off.
    /// </summary>
    public abstract class StatefulEventTriggerBase<TEventID>
        where TEventID : struct, IConvertible, IFormattable, IComparable
    {
    }
}
