/*
 * A pooled component placed on an entity inside a host, naming that host and the occupant
 * attributes it was loaded with. Reserve takes a pooled instance and sets both values, and release
 * clears them.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class OccupantComponent<TEntity> : PooledComponentBase<TEntity, OccupantComponent<TEntity>> where TEntity : EntityType
    {
        private IOccupantAttributes mAttributes;
        private Entity<TEntity> mHost;

        public IOccupantAttributes Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mAttributes; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mAttributes = value; }
        }

        public Entity<TEntity> Host
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mHost; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mHost = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OccupantComponent<TEntity> Reserve(Entity<TEntity> host, IOccupantAttributes attributes)
        {
            // This is the base pool's parameterless Reserve; host and attributes are set only
            // after it returns.
            OccupantComponent<TEntity> occupantComponent = Reserve();

            occupantComponent.Host = host;
            occupantComponent.Attributes = attributes;

            return occupantComponent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Clearing both keeps a reused component from naming an old host. HostProcessor reads
            // Host and treats an invalid one as no host to unload from.
            mAttributes = null;
            mHost = Entity<TEntity>.Null;
        }
    }
}
