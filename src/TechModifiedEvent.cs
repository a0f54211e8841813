/*
 * A pooled event reporting that a tech on an owner's tree was changed. It carries the owner, the
 * tech, the operation applied and the tech's state afterwards. GetEvent takes an instance from the
 * pool and fills every field, Clone builds another pooled instance with the same values, and
 * release resets each field so a reused instance holds no earlier owner or tech.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class TechModifiedEvent<TEntity> : ExternalEvent<TechModifiedEvent<TEntity>> where TEntity : EntityType
    {
        public Entity<TEntity> TechOwner { get; private set; }
        public TechAttributes TechAttributes { get; private set; }
        public ModificationOperation TechModifyOperation { get; private set; }
        public TechState CurrentTechState { get; private set; }

        public override TechModifiedEvent<TEntity> Clone()
        {
            return GetEvent(TechOwner, TechAttributes, TechModifyOperation, CurrentTechState);
        }

        public static TechModifiedEvent<TEntity> GetEvent(Entity<TEntity> techOwner,
                                                          TechAttributes techAttributes,
                                                          ModificationOperation techModifyOperation,
                                                          TechState techState)
        {
            // Reserve takes an instance from the event pool, and all four fields are set so no
            // value from an earlier use remains.
            TechModifiedEvent<TEntity> ret = Reserve();

            ret.TechOwner = techOwner;
            ret.TechAttributes = techAttributes;
            ret.TechModifyOperation = techModifyOperation;
            ret.CurrentTechState = techState;

            return ret;
        }

        protected override void OnEventReleased()
        {
            TechOwner = Entity<TEntity>.Null;
            TechAttributes = null;
            TechModifyOperation = default;
            CurrentTechState = default;
        }
    }
}
