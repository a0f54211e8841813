// Stands in for the absent engine: base of component classes, holding the type's ComponentID.
namespace Carbon.Core.Entities
{
    public abstract class ComponentBase<TEntity, TComponent> where TEntity : EntityType where TComponent : ComponentBase<TEntity, TComponent>
    {
        public static ComponentID<TEntity, TComponent> ComponentID { get; private set; }

        public static void InitializeComponentID(EntitySystem<TEntity> entitySystem)
        {
            ComponentID = new ComponentID<TEntity, TComponent>(entitySystem);
        }

        public static void ShutdownComponentID()
        {
            ComponentID = default;
        }
    }
}
