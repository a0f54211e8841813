/*
 * Synchronous event telling listeners that a commander could not be given a valid task.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// The infrastructure manager found no valid task for the commander.
    /// </summary>
    public sealed class NonexistentChamberAssignmentCommandEvent : SynchronousEvent<NonexistentChamberAssignmentCommandEvent>
    {
        public Entity<Sim> Commander { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static NonexistentChamberAssignmentCommandEvent GetEvent(Entity<Sim> commander)
        {
            return new NonexistentChamberAssignmentCommandEvent { Commander = commander };
        }
    }
}
