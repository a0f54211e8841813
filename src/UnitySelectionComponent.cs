using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// How many of a commander's tasks its player has selected.
    /// </summary>
    public sealed class UnitySelectionComponent
    {
        public int SelectedCount;
    }
}
