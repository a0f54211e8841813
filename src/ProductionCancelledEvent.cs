using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// Told for each production a producer's queue lets go of on a cancel, before it is released:
    /// the producer, its commander and the production taken as a tech (null when it produces no
    /// tech).
    /// </summary>
    public sealed class ProductionCancelledEvent<TEntity> : ExternalEvent<ProductionCancelledEvent<TEntity>>
        where TEntity : EntityType
    {
        public Entity<TEntity> ProducerEntity { get; private set; }
        public Entity<TEntity> Commander { get; private set; }
        public TechProduction Production { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ProductionCancelledEvent<TEntity> GetEvent(Entity<TEntity> producer, Entity<TEntity> commander, TechProduction production)
        {
            ProductionCancelledEvent<TEntity> ev = Reserve();
            ev.ProducerEntity = producer;
            ev.Commander = commander;
            ev.Production = production;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ProductionCancelledEvent<TEntity> Clone()
        {
            return GetEvent(ProducerEntity, Commander, Production);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            ProducerEntity = default;
            Commander = default;
            Production = null;
        }
    }
}
