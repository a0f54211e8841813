using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The objects the simulation running on this thread registered: its entities.
    /// </summary>
    public static class SimRegistry
    {
        [System.ThreadStatic]
        private static EntityProcess<Sim, SimCreationPayload> sCurrent;

        /// <summary>
        /// The process whose objects the registry lists on this thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Use(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            sCurrent = entityProcess;
        }

        public static Collection<Entity<Sim>> Objects
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var objects = new Collection<Entity<Sim>>();
                if (sCurrent?.EntitySystem != null)
                {
                    foreach (Entity<Sim> entity in sCurrent.EntitySystem.Query())
                    {
                        objects.Add(entity);
                    }
                }
                return objects;
            }
        }
    }
}
