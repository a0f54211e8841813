using Carbon.Core.Events;
using Carbon.Core.Collections;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// This event is dispatched from: <see cref="BuffCalculatedSystem{}"/> .
    /// <para/>The systems that subscribe to respond to this event:
    /// </summary>
    public class BuffCalculatedEvent<TEntity> : ExternalEvent<BuffCalculatedEvent<TEntity>> where TEntity : EntityType
    {
        /// <summary>
        /// An Entity/Payload must be created for EVERY entity in the game so it's backing data can be modified. (This doesn't mean it has to all contain generalized information about that entity nor does it mean each payload needs to contain information for every buff system.)
        /// </summary>
        public readonly Collection<BuffCalculatedPayload<TEntity>> BuffedEntities = Collection<BuffCalculatedPayload<TEntity>>.Reserve();

        public override BuffCalculatedEvent<TEntity> Clone()
        {
            return GetEvent(BuffedEntities);
        }

        public static BuffCalculatedEvent<TEntity> GetEvent(Collection<BuffCalculatedPayload<TEntity>> buffedEntities)
        {
            // Generating a NEW event because we don't want any of its data to get lost for the next time we need to generate
            var result = Reserve();

            // Copied so that the caller's list can be reused for the next calculation.
            result.BuffedEntities.Copy(buffedEntities);

            return result;
        }

        protected override void OnEventReleased()
        {
            // Cleared rather than disposed because the list belongs to this pooled instance.
            BuffedEntities.Clear();
        }
    }
}
