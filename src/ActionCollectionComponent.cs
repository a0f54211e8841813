using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// An entity's action collection: the action threads it runs (ActionCollectionProcessor), and
    /// what happens to the entity once none is left.
    /// </summary>
    public sealed class ActionCollectionComponent : PooledComponentBase<Sim, ActionCollectionComponent>
    {
        public readonly Collection<ActionThread> Children = new Collection<ActionThread>();

        /// <summary>
        /// The most drastic completion asked for by the threads queued since the collection last
        /// completed.
        /// </summary>
        public ActionCollectionCompletionEventType CompletionEventType;

        /// <summary>
        /// The entity's collection; an entity running no actions yet gets an empty one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ActionCollectionComponent Get(Entity<Sim> entity)
        {
            if (!entity.TryGetComponent(out ActionCollectionComponent component))
            {
                component = entity.AddComponent(Reserve());
            }
            return component;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            Children.Clear();
            CompletionEventType = ActionCollectionCompletionEventType.None;
        }
    }
}
