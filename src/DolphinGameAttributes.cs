/*
 * Holds one AIHarvestingPriority collection created with the object. The field is readonly, so the
 * collection can be filled but never replaced.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The AI's game data the harvesting reads.
    /// </summary>
    public sealed class DolphinGameAttributes
    {
        public readonly Collection<AIHarvestingPriority> AIHarvestingPriorityAttributes = new Collection<AIHarvestingPriority>();
    }
}
