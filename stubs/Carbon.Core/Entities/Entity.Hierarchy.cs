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

        // The nearest ancestor the visitor accepts (Visit accepts any).
        public bool TryParent(System.Func<Entity<TEntity>, bool> visitor, out Entity<TEntity> parent)
        {
            for (Entity<TEntity> ancestor = Parent; ancestor.IsValid; ancestor = ancestor.Parent)
            {
                if (visitor(ancestor))
                {
                    parent = ancestor;
                    return true;
                }
            }
            parent = default;
            return false;
        }

        public bool Visit(Entity<TEntity> ancestor) => ancestor.IsValid;

        // Marks the entity's data changed this frame.
        public void MarkAsUpdated()
        {
            if (IsValid)
            {
                ++mSlot.UpdateCount;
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

        // The entity's owner: the process of its entity type (the type itself is not known here).
        public EntityOwner Owner => new EntityOwner(null);

        public int GetID() => Id;

        // The entity's identifier (its id).
        public EntityIdentifier Identifier => new EntityIdentifier(Id);

        // The component of the entity or of its nearest ancestor that has one (none: null).
        public TComponent GetPrimaryComponent<TComponent>() where TComponent : class
        {
            for (Entity<TEntity> current = this; current.IsValid; current = current.Parent)
            {
                if (current.TryGetComponent(out TComponent component))
                {
                    return component;
                }
            }
            return null;
        }

        // The entity's key: its id.
        public int Key => Id;

        // The process that owns the entity's system.
        public object SystemOwner => IsValid ? mSlot.System?.Owner : null;

        // The event goes out through the entity's system.
        public void SendEvent(Carbon.Core.Events.EventBase ev)
        {
            if (IsValid)
            {
                mSlot.System?.EventSink?.Post(ev);
            }
        }

        // The entity's components of the type (one at most here).
        public Carbon.Core.Collections.Collection<TComponent> GetComponents<TComponent>() where TComponent : class
        {
            var components = new Carbon.Core.Collections.Collection<TComponent>();
            TComponent component = GetComponent<TComponent>();
            if (component != null)
            {
                components.Add(component);
            }
            return components;
        }

        // What the entity lives in (its entity system).
        public object Process => IsValid ? mSlot.System : null;

        // The database of what the entity's system holds, resolved by id.
        public EntityDatabase<TEntity> DB => new EntityDatabase<TEntity>(EntityManager);

        public EntityManager<TEntity> EntityManager => new EntityManager<TEntity>(IsValid ? mSlot.System : null);
    }

    public readonly struct EntityIdentifier
    {
        public readonly int Id;

        public EntityIdentifier(int id)
        {
            Id = id;
        }
    }

    public readonly struct EntityOwner
    {
        public readonly EntityType EntityType;

        public EntityOwner(EntityType entityType)
        {
            EntityType = entityType;
        }
    }

    // An id of something the entity database makes from the system's entities.
    public readonly struct EntityDatabaseID<TEntity, TResult> where TEntity : EntityType
    {
        public readonly System.Func<EntityManager<TEntity>, TResult> Make;

        public EntityDatabaseID(System.Func<EntityManager<TEntity>, TResult> make)
        {
            Make = make;
        }
    }

    public readonly struct EntityDatabase<TEntity> where TEntity : EntityType
    {
        private readonly EntityManager<TEntity> mEntityManager;

        public EntityDatabase(EntityManager<TEntity> entityManager)
        {
            mEntityManager = entityManager;
        }

        public TResult Resolve<TResult>(EntityDatabaseID<TEntity, TResult> id) => id.Make(mEntityManager);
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

        // The entities of the system (of a valid entity).
        public EntityQuery<TEntity> Query() => mSystem.Query();

        public Entity<TEntity> GetEntity(int id)
        {
            Entity<TEntity> entity = default;
            mSystem?.TryGetEntity(id, out entity);
            return entity;
        }
    }
}
