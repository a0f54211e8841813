// Stands in for the absent engine: the entity hierarchy (a parent and ordered children per entity) and
// the entity manager's lookups over it.
using Carbon.Core.Collections;

namespace Carbon.Core.Entities
{
    public readonly partial struct Entity<TEntity>
    {
        private static readonly Collection<Entity<TEntity>> sNoChildren = new Collection<Entity<TEntity>>();

        // The parent, or the empty handle for a root entity.
        public Entity<TEntity> Parent => IsValid && mSlot.Parent.IsValid ? mSlot.Parent : default;

        public bool HasParent => Parent.IsValid;

        // The children, in the order they were parented; read-only for callers (use SetParent).
        public Collection<Entity<TEntity>> Children => IsValid ? mSlot.Children : sNoChildren;

        // The topmost ancestor (the entity itself when it has no parent).
        public Entity<TEntity> Root
        {
            get
            {
                Entity<TEntity> root = this;
                while (root.Parent.IsValid)
                {
                    root = root.Parent;
                }
                return root;
            }
        }

        // Moves the entity under the new parent (the empty handle makes it a root).
        public void SetParent(Entity<TEntity> parent)
        {
            if (!IsValid)
            {
                return;
            }
            Entity<TEntity> oldParent = Parent;
            if (oldParent.IsValid)
            {
                oldParent.mSlot.Children.Remove(this);
            }
            mSlot.Parent = parent;
            if (parent.IsValid)
            {
                parent.mSlot.Children.Add(this);
            }
        }

        // The blueprint prototype the entity was made from (0 when none was given).
        public int PrototypeID => IsValid ? mSlot.PrototypeID : 0;

        public void SetPrototypeID(int prototypeID)
        {
            if (IsValid)
            {
                mSlot.PrototypeID = prototypeID;
            }
        }

        public EntityManager<TEntity> EntityManager => new EntityManager<TEntity>(IsValid ? mSlot.System : null);
    }

    // The lookups of the system an entity lives in.
    public readonly struct EntityManager<TEntity> where TEntity : EntityType
    {
        private readonly EntitySystem<TEntity> mSystem;

        public EntityManager(EntitySystem<TEntity> system)
        {
            mSystem = system;
        }

        // The entity itself or its nearest ancestor that has the component.
        public bool TryGetFirstAncestorWith<TComponent>(Entity<TEntity> entity, out TComponent component) where TComponent : class
        {
            for (Entity<TEntity> current = entity; current.IsValid; current = current.Parent)
            {
                if (current.TryGetComponent(out component))
                {
                    return true;
                }
            }
            component = null;
            return false;
        }

        public Entity<TEntity> GetEntity(int id)
        {
            Entity<TEntity> entity = default;
            mSystem?.TryGetEntity(id, out entity);
            return entity;
        }
    }
}
