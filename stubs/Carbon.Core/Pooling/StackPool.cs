// Stands in for the absent engine: pool that hands out objects and takes them back, last in first out.
namespace Carbon.Core.Pooling
{
    using System;

    public class StackPool<T> : ObjectPool<T>
    {
        public static readonly StackPool<T> Shared = new StackPool<T>();

        private int mInitialCapacity;

        public StackPool()
            : this(null, 0)
        {
        }

        public StackPool(int capacity, int growth = 0)
            : this(null, capacity)
        {
            GrowthAmount = growth;
        }

        public StackPool(StackPoolSettings<T> settings)
            : this(null, settings.Capacity)
        {
            GrowthAmount = settings.Growth;
        }

        public StackPool(string name, Func<T> factory, int capacity, int growth)
            : this(factory, capacity)
        {
            DebugName = name;
            GrowthAmount = growth;
        }

        public StackPool(Func<T> factory, int capacity = 0)
            : base(factory)
        {
            Reset(capacity);
        }

        public Func<T> ItemCreator
        {
            get => mFactory;
            set => mFactory = value ?? Activator.CreateInstance<T>;
        }

        // Kept for the caller; items are set up by their owners after they are reserved.
        public Action<T> ItemInitializer { get; set; }

        // Runs on every item given back, before it is stored.
        public Action<T> ItemReleaser
        {
            get => mReleaser;
            set => mReleaser = value;
        }

        // Setting it fills the pool up to that many free items.
        public int InitialCapacity
        {
            get => mInitialCapacity;
            set => Reset(value);
        }

        public int GrowthAmount { get; set; }

        public string DebugName { get; set; }

        public T Reserve() => Obtain();

        public void Reserve(out T item) => item = Obtain();

        public T ReserveObject() => Obtain();

        public T ReserveItem() => Obtain();

        public T GetOrCreate() => Obtain();

        // A new item from the factory, not taken from the free ones.
        public T Create()
        {
            T item = mFactory();
            mReserved.Add(item);
            return item;
        }

        // The last free item; the pool must not be empty.
        public T TakeLast()
        {
            if (mFree.Count == 0)
            {
                throw new InvalidOperationException("The pool has no free item.");
            }

            return Obtain();
        }

        // False, and nothing made, when no item is free.
        public bool TryPop(out T item)
        {
            if (mFree.Count == 0)
            {
                item = default;
                return false;
            }

            item = Obtain();
            return true;
        }

        public void ReleaseObject(T item) => Release(item);

        public void ReleaseItem(T item) => Release(item);

        public void Recycle(T item) => Release(item);

        public void Add(T item) => Release(item);

        // Releasing the pool itself drops every item.
        public void Release() => Clear();

        public void DeallocatePool() => Clear();

        public void Shutdown(bool clear = true) => Clear();

        public bool CheckIndex(T item) => IsReserved(item);

        // Every item still out goes back to the free ones.
        public void ReleaseValues()
        {
            foreach (T item in mReserved)
            {
                mFree.Push(item);
            }

            mReserved.Clear();
        }

        public void Register(Action<T> releaser) => mReleaser = releaser;

        public void Reset(int capacity)
        {
            Clear();
            SetCapacity(capacity);
        }

        // Makes new items until that many are free.
        public void SetCapacity(int capacity)
        {
            mInitialCapacity = capacity;
            while (mFree.Count < capacity)
            {
                mFree.Push(mFactory());
            }
        }

        public void InitializePool(int capacity) => SetCapacity(capacity);

        public void Initialize() => SetCapacity(mInitialCapacity);

        // The upper bound and strictness only limit memory; the pool is filled to the capacity.
        public void Initialize(int capacity, int maxCount, bool strict) => SetCapacity(capacity);
    }

    public struct StackPoolSettings<T>
    {
        public readonly int Capacity;
        public readonly int Growth;
        public readonly bool Strict;

        public StackPoolSettings(int capacity, int growth, bool strict)
        {
            Capacity = capacity;
            Growth = growth;
            Strict = strict;
        }
    }
}
