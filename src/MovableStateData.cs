/*
 * Blueprint element that gives the population cost of the movable state as a plain integer.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class MovableStateData : EntityBlueprintElement
    {
        public int PopulationCost;
    }
}
