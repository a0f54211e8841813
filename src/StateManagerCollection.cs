using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The state managers of an entity: each holds states by type.
    /// </summary>
    public sealed class StateManagerCollection
    {
        public readonly Collection<StateManager> Managers = new Collection<StateManager>();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ForEach<TContext>(TContext context, System.Action<TContext, StateManager> action)
        {
            for (int i = 0; i < Managers.Count; ++i)
            {
                action(context, Managers[i]);
            }
        }

        /// <summary>
        /// Runs the action on the first state of the type any manager holds, with the commander and
        /// its anchors.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryGet<TState>(int key, (Entity<Sim> commanderEntity, Collection<Entity<Sim>> anchorEntities) context, System.Action<(Entity<Sim> commanderEntity, Collection<Entity<Sim>> anchorEntities), int, TState> action) where TState : class
        {
            for (int i = 0; i < Managers.Count; ++i)
            {
                if (Managers[i].TryGet(key, context, action))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
