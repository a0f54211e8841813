/*
 * Keeps a private list of activity objects and answers whether any of them is of a given type.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A unit's activities (what it is busy doing), by kind.
    /// </summary>
    public sealed class ActivityComponent
    {
        private readonly List<object> mActivities = new List<object>();

        public int Count => mActivities.Count;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasActivityOfType<T>()
        {
            // This is a linear scan. The is test also matches subclasses of T and implementations
            // of T when T is an interface, and an empty list gives false.
            foreach (object activity in mActivities)
            {
                if (activity is T)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
