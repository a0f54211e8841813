/*
 * Wraps a status effect stack collection as a pooled component, handing the collection to
 * SimulationUtility on release and folding its checksum into the component's own.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public sealed class StatusEffectComponent<TEntity> : PooledComponentBase<TEntity, StatusEffectComponent<TEntity>> where TEntity : EntityType
    {
        public readonly StatusEffectStackCollection StatusEffectStackCollection;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            SimulationUtility.DeallocateEntityCollection(StatusEffectStackCollection);
        }

        /// <summary>
        /// The result starts from 0, so it equals the collection's checksum (7 when the collection
        /// reports 7), or 0 when the collection is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            int checksum = 0;

            checksum = checksum * 101 + ((StatusEffectStackCollection != null)? StatusEffectStackCollection.GetChecksum():0);
            return checksum;
        }
    }
}
