// Stands in for the absent engine: entity handle, valid while its slot keeps the generation it was made with.
using System;

namespace Carbon.Core.Entities
{
    public readonly partial struct Entity<TEntity> : IEquatable<Entity<TEntity>> where TEntity : EntityType
    {
        public static readonly Entity<TEntity> None = default;
        public static readonly Entity<TEntity> Invalid = default;
        public static readonly Entity<TEntity> Null = default;
        public static readonly Entity<TEntity> kNull = default;
        public static readonly Entity<TEntity> sNull = default;
        public static readonly Entity<TEntity> Empty = default;

        private readonly EntitySlot<TEntity> mSlot;
        private readonly int mGeneration;

        // Save files write a handle through the LitJson add-on.
        static Entity()
        {
            LitJson.JsonEngineTypes.RegisterEntity<TEntity>();
        }

        internal Entity(EntitySlot<TEntity> slot) : this(slot, slot.Generation)
        {
        }

        internal Entity(EntitySlot<TEntity> slot, int generation)
        {
            mSlot = slot;
            mGeneration = generation;
        }

        public bool IsValid => mSlot != null && mSlot.Generation == mGeneration;
        public int Id => mSlot != null ? mSlot.Id : 0;
        public int Generation => mGeneration;
        public string DebugLabel => IsValid ? mSlot.DebugLabel : null;

        // Other spellings of the handle's state and id.
        public bool IsAlive => IsValid;
        public int ID => Id;
        public int EntityId => Id;
        public string Name => DebugLabel;
        public uint GlobalId => (uint)Id;
        public int GetEntityId() => Id;
        public bool IsEntityDead() => !IsValid;
        public bool IsNull() => !IsValid;
        public bool IsNotNull => IsValid;
        // The entity's current order of the kind: its order component of that type (null: none).
        public TComponent GetCurrentOrder<TComponent>() where TComponent : class => GetComponent<TComponent>();

        // The components seen as one container (both spellings).
        public EntityComponents<TEntity> Components => new EntityComponents<TEntity>(this);
        public EntityComponents<TEntity> ComponentManager => Components;

        // Which entity set the handle points into; this stand-in keeps live entities only.
        public EntityDestination Destination => IsValid ? EntityDestination.LiveEntities : EntityDestination.None;

        public int GetChecksum() => unchecked(Id * 31 + mGeneration);

        // A handle is a value: its copy is the same entity.
        public Entity<TEntity> Clone() => this;

        // True while this entity is alive in the given entity system (commands check their entities before running).
        public bool SelfValidate(EntitySystem<TEntity> againstEntities) => againstEntities.Contains(this);

        public TComponent Add<TComponent>() where TComponent : class, new()
        {
            return AddComponent(new TComponent());
        }

        public TComponent AddComponent<TComponent>() where TComponent : class, new()
        {
            return AddComponent(new TComponent());
        }

        public TComponent AddComponent<TComponent>(TComponent component) where TComponent : class
        {
            Slot.Components[typeof(TComponent)] = component;
            return component;
        }

        public TComponent AddComponent<TComponent>(ComponentID<TEntity, TComponent> componentID, TComponent component) where TComponent : class => AddComponent(component);
        public TComponent Add<TComponent>(TComponent component) where TComponent : class => AddComponent(component);
        public TComponent Set<TComponent>(TComponent component) where TComponent : class => AddComponent(component);
        public TComponent Set<TComponent>() where TComponent : class, new() => AddComponent(new TComponent());
        public TComponent AttachComponent<TComponent>(TComponent component) where TComponent : class => AddComponent(component);
        public TComponent Attach<TComponent>(TComponent component) where TComponent : class => AddComponent(component);
        public TComponent AssignComponent<TComponent>(TComponent component) where TComponent : class => AddComponent(component);
        public TComponent AddPoolComponent<TComponent>(TComponent component) where TComponent : class => AddComponent(component);
        public TComponent AttachNewComponent<TComponent>() where TComponent : class, new() => AddComponent(new TComponent());
        public TComponent AddNewComponent<TComponent>() where TComponent : class, new() => AddComponent(new TComponent());

        public TComponent GetOrAdd<TComponent>() where TComponent : class, new()
        {
            return GetComponent<TComponent>() ?? AddComponent(new TComponent());
        }

        public TComponent Get<TComponent>() where TComponent : class
        {
            return GetComponent<TComponent>();
        }

        public TComponent GetComponent<TComponent>() where TComponent : class
        {
            return IsValid && mSlot.Components.TryGetValue(typeof(TComponent), out var component) ? (TComponent)component : null;
        }

        public TComponent GetComponent<TComponent>(out bool hasComponent) where TComponent : class
        {
            var component = GetComponent<TComponent>();
            hasComponent = component != null;
            return component;
        }

        public TComponent GetComponent<TComponent>(ComponentID<TEntity, TComponent> componentID) where TComponent : class
        {
            return GetComponent<TComponent>();
        }

        public bool TryGetComponent<TComponent>(out TComponent component) where TComponent : class
        {
            component = GetComponent<TComponent>();
            return component != null;
        }

        public bool TryGet<TComponent>(out TComponent component) where TComponent : class => TryGetComponent(out component);
        public TComponent GetComponentUnchecked<TComponent>() where TComponent : class => GetComponent<TComponent>();

        // The entity's random source: seeded by its id, so its draws are the same on every machine.
        public Carbon.Core.Numerics.Q64.Random Random => new Carbon.Core.Numerics.Q64.Random(Id);

        // The component of exactly this type, or null.
        public object GetComponentByType(Type type)
        {
            return IsValid && mSlot.Components.TryGetValue(type, out var component) ? component : null;
        }

        // The component of this type, or else the first one (in the order added) that is of it, e.g. an interface.
        public TComponent As<TComponent>() where TComponent : class
        {
            var component = GetComponent<TComponent>();
            if (component == null && IsValid)
            {
                foreach (var candidate in mSlot.Components.Values)
                {
                    if (candidate is TComponent match)
                    {
                        return match;
                    }
                }
            }
            return component;
        }

        public bool HasComponentOfType(Type componentType) => HasType(componentType);

        public bool Has<TComponent>() where TComponent : class
        {
            return IsValid && mSlot.Components.ContainsKey(typeof(TComponent));
        }

        public bool HasComponent<TComponent>() where TComponent : class
        {
            return Has<TComponent>();
        }

        public bool HasComponent<TComponent>(ComponentID<TEntity, TComponent> componentID) where TComponent : class
        {
            return Has<TComponent>();
        }

        public bool Remove<TComponent>() where TComponent : class
        {
            return IsValid && mSlot.Components.Remove(typeof(TComponent));
        }

        public bool RemoveComponent<TComponent>() where TComponent : class
        {
            return Remove<TComponent>();
        }

        public bool RemoveComponent<TComponent>(ComponentID<TEntity, TComponent> componentID) where TComponent : class => Remove<TComponent>();
        public bool DetachComponent<TComponent>() where TComponent : class => Remove<TComponent>();
        public bool DetachComponent<TComponent>(ComponentID<TEntity, TComponent> componentID) where TComponent : class => Remove<TComponent>();

        // Runs a piece of entity-type logic on this entity with two arguments and hands back its result.
        public TResult Invoke<T1, T2, TResult>(Func<Entity<TEntity>, T1, T2, TResult> logic, T1 first, T2 second) => logic(this, first, second);

        internal bool IsIn(EntitySlot<TEntity>[] slots) => IsValid && Id < slots.Length && slots[Id] == mSlot;

        internal bool HasType(Type componentType)
        {
            return IsValid && mSlot.Components.ContainsKey(componentType);
        }

        private EntitySlot<TEntity> Slot
        {
            get
            {
                if (!IsValid)
                {
                    throw new InvalidOperationException("The entity is not valid.");
                }
                return mSlot;
            }
        }

        public bool Equals(Entity<TEntity> other) => mSlot == other.mSlot && mGeneration == other.mGeneration;
        public override bool Equals(object obj) => obj is Entity<TEntity> other && Equals(other);
        public override int GetHashCode() => unchecked(Id * 397 ^ mGeneration);
        public override string ToString() => mSlot == null ? "Entity(None)" : $"Entity({Id}:{mGeneration} {mSlot.DebugLabel})";

        public static bool operator ==(Entity<TEntity> a, Entity<TEntity> b) => a.Equals(b);
        public static bool operator !=(Entity<TEntity> a, Entity<TEntity> b) => !a.Equals(b);

        // Lets `Entity<T> e = null;` mean the empty handle.
        public static implicit operator Entity<TEntity>(NullHandle handle) => default;

        public sealed class NullHandle
        {
            private NullHandle()
            {
            }
        }
    }

    public static class Entity
    {
        public static Entity<TEntity> Null<TEntity>() where TEntity : EntityType => default;
    }
}
