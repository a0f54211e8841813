/*
 * Base for components that have one shared instance per entity type and component type, kept in a
 * static property. InitializeComponentID first sets up the component ID through the base class and
 * then creates a fresh instance. ShutdownComponentID clears the instance before the base shuts the
 * ID down, so Instance is null outside that window.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Carbon.Simulation {
    [AllocationFreeType]
    public abstract class SingletonComponentBase<TEntity, TComponent> : ComponentBase<TEntity, TComponent>
        where TEntity : EntityType
        where TComponent : SingletonComponentBase<TEntity, TComponent>, new() {

        public static TComponent Instance { [MethodImpl(AggressiveInlining)] get; [MethodImpl(AggressiveInlining)] private set; }

        [MethodImpl(AggressiveInlining)]
        public static void InitializeComponentID(EntitySystem<TEntity> entitySystem) {
            ComponentBase<TEntity, TComponent>.InitializeComponentID(entitySystem);
            Instance = new TComponent();
        }

        [MethodImpl(AggressiveInlining)]
        public static void ShutdownComponentID() {
            Instance = null;
            ComponentBase<TEntity, TComponent>.ShutdownComponentID();
        }

        [MethodImpl(AggressiveInlining)]
        protected SingletonComponentBase() { }
    }
}
