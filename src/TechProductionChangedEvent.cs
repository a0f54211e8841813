using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pipeline;

namespace Carbon.Simulation
{
    /// <summary>
    /// Told when a tech production changed on a tech owner's tree (TechTreeProcessor's
    /// production-lock handlers): the owner, the production's values (TechProduction's
    /// container) and whether the production holds its lock there now.
    /// </summary>
    public sealed class TechProductionChangedEvent<TEntity> : ExternalEvent<TechProductionChangedEvent<TEntity>>
        where TEntity : EntityType
    {
        public Entity<TEntity> TechOwner { get; private set; }
        public IKVContainer Production { get; private set; }
        public bool Locked { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TechProductionChangedEvent()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TechProductionChangedEvent(Entity<TEntity> techOwner, IKVContainer production, bool locked)
        {
            TechOwner = techOwner;
            Production = production;
            Locked = locked;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override TechProductionChangedEvent<TEntity> Clone()
        {
            return new TechProductionChangedEvent<TEntity>(TechOwner, Production, Locked);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            TechOwner = default;
            Production = null;
            Locked = false;
        }
    }
}
