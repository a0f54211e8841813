// Stands in for the absent engine: creates, finds and destroys entities and holds their components.
using System;
using System.Collections.Generic;

namespace Carbon.Core.Entities
{
    public sealed class EntitySystem<TEntity> where TEntity : EntityType
    {
        public readonly EntityTracker mTracker = new EntityTracker();

        private readonly EntitySlot<TEntity>[] mSlots;
        private readonly int mMaxComponentsPerEntity;
        private readonly Queue<int> mFreeIds = new Queue<int>();
        private readonly List<Type> mComponentTypes = new List<Type>();
        private int mNextId = 1;

        public EntitySystem(int maxEntities, int maxComponentsPerEntity)
        {
            mSlots = new EntitySlot<TEntity>[maxEntities + 1];
            mMaxComponentsPerEntity = maxComponentsPerEntity;
            sLatest = this;
        }

        // The system that entity handles read from a stream resolve against.
        internal static EntitySystem<TEntity> sLatest;

        public int MaxEntityCount => mSlots.Length - 1;

        // The process that owns the system, and where its entities' events go.
        public object Owner { get; set; }

        public Carbon.Core.Events.IEventBroadcaster EventSink { get; set; }

        // The entities alive now.
        public int Count
        {
            get
            {
                int count = 0;
                foreach (EntitySlot<TEntity> slot in mSlots)
                {
                    if (slot != null && slot.IsAlive)
                    {
                        ++count;
                    }
                }
                return count;
            }
        }

        public Entity<TEntity> CreateEntity(string debugLabel)
        {
            int id;
            if (mFreeIds.Count > 0)
            {
                id = mFreeIds.Dequeue();
            }
            else if (mNextId < mSlots.Length)
            {
                id = mNextId++;
            }
            else
            {
                throw new InvalidOperationException($"More than {MaxEntityCount} entities.");
            }
            return Revive(id, debugLabel, (mSlots[id]?.Generation ?? 0) + 1);
        }

        public Entity<TEntity> CreateEntity(string debugLabel, long lifetime)
        {
            return CreateEntity(debugLabel);
        }

        // Recreates the entity with this exact id and generation (loading a save or a replay).
        public Entity<TEntity> CreateEntity(int id, string debugLabel, long lifetime, int generation)
        {
            if (id <= 0 || id >= mSlots.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(id));
            }
            if (mSlots[id] != null && mSlots[id].IsAlive)
            {
                throw new InvalidOperationException($"Entity id {id} is in use.");
            }
            while (mNextId <= id)
            {
                if (mNextId != id)
                {
                    mFreeIds.Enqueue(mNextId);
                }
                ++mNextId;
            }
            if (mFreeIds.Contains(id))
            {
                var rest = mFreeIds.ToArray();
                mFreeIds.Clear();
                foreach (var freeId in rest)
                {
                    if (freeId != id)
                    {
                        mFreeIds.Enqueue(freeId);
                    }
                }
            }
            return Revive(id, debugLabel, generation);
        }

        public void DestroyEntity(Entity<TEntity> entity)
        {
            if (!entity.IsValid)
            {
                return;
            }
            var slot = mSlots[entity.Id];
            slot.Components.Clear();
            entity.SetParent(default);
            slot.Children.Clear();
            slot.IsAlive = false;
            ++slot.Generation;
            mFreeIds.Enqueue(entity.Id);
        }

        public bool TryGetEntity(int id, out Entity<TEntity> entity)
        {
            var slot = id > 0 && id < mSlots.Length ? mSlots[id] : null;
            entity = slot != null && slot.IsAlive ? new Entity<TEntity>(slot) : default;
            return entity.IsValid;
        }

        // The handle of the id and generation, made or not yet made: valid while that entity lives.
        internal Entity<TEntity> GetHandle(int id, int generation)
        {
            if (id <= 0 || id >= mSlots.Length)
            {
                return default;
            }
            var slot = mSlots[id] ??= new EntitySlot<TEntity>(id, mMaxComponentsPerEntity) { System = this };
            return new Entity<TEntity>(slot, generation);
        }

        // True while the entity is alive in this system (a handle of another system is not).
        public bool Contains(Entity<TEntity> entity)
        {
            return entity.IsIn(mSlots);
        }

        public bool LookupEntity(Entity<TEntity> entity)
        {
            return Contains(entity);
        }

        public EntityQuery<TEntity> Query()
        {
            return new EntityQuery<TEntity>(this, Array.Empty<Type>(), Array.Empty<Type>());
        }

        public EntityQuery<TEntity> Query(Func<EntityQuery<TEntity>, EntityQuery<TEntity>> filter)
        {
            return filter(Query());
        }

        internal int RegisterComponentType(Type componentType)
        {
            var index = mComponentTypes.IndexOf(componentType);
            if (index < 0)
            {
                index = mComponentTypes.Count;
                mComponentTypes.Add(componentType);
            }
            return index;
        }

        // Live entities in id order, so every walk over them is deterministic.
        internal IEnumerable<Entity<TEntity>> LiveEntities()
        {
            for (int id = 1; id < mNextId; ++id)
            {
                var slot = mSlots[id];
                if (slot != null && slot.IsAlive)
                {
                    yield return new Entity<TEntity>(slot);
                }
            }
        }

        private Entity<TEntity> Revive(int id, string debugLabel, int generation)
        {
            var slot = mSlots[id] ??= new EntitySlot<TEntity>(id, mMaxComponentsPerEntity);
            slot.Generation = generation;
            slot.DebugLabel = debugLabel;
            slot.IsAlive = true;
            slot.Components.Clear();
            slot.Components[typeof(Alive)] = Alive.Instance;
            slot.System = this;
            slot.Parent = default;
            slot.Children.Clear();
            slot.PrototypeID = 0;
            return new Entity<TEntity>(slot);
        }
    }

    public sealed class EntityTracker
    {
        public int mCurrentTickNumber;
    }

    internal sealed class EntitySlot<TEntity> where TEntity : EntityType
    {
        public readonly int Id;
        public readonly Dictionary<Type, object> Components;
        public int Generation;
        public bool IsAlive;
        public string DebugLabel;
        // The hierarchy: the entity's parent and its children, in the order they joined.
        public Entity<TEntity> Parent;
        public readonly Carbon.Core.Collections.Collection<Entity<TEntity>> Children = new Carbon.Core.Collections.Collection<Entity<TEntity>>();
        public EntitySystem<TEntity> System;
        public int PrototypeID;
        public int UpdateCount;

        public EntitySlot(int id, int componentCapacity)
        {
            Id = id;
            Components = new Dictionary<Type, object>(componentCapacity);
        }
    }
}
