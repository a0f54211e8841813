// Stands in for the absent engine: entity handle, valid while its slot keeps the generation it was made with.
using System;

namespace Carbon.Core.Entities
{
    public readonly struct Entity<TEntity> : IEquatable<Entity<TEntity>> where TEntity : EntityType
    {
        public static readonly Entity<TEntity> None = default;
        public static readonly Entity<TEntity> Invalid = default;
        public static readonly Entity<TEntity> Null = default;

        private readonly EntitySlot<TEntity> mSlot;
        private readonly int mGeneration;

        internal Entity(EntitySlot<TEntity> slot)
        {
            mSlot = slot;
            mGeneration = slot.Generation;
        }

        public bool IsValid => mSlot != null && mSlot.Generation == mGeneration;
        public int Id => mSlot != null ? mSlot.Id : 0;
        public int Generation => mGeneration;
        public string DebugLabel => IsValid ? mSlot.DebugLabel : null;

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
