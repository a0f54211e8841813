/*
 * Declares an empty static class in the simulation namespace, with no members.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public static class HeightInitializer
    {
    }
}
