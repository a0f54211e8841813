/*
 * Steps through targets with GetNext and starts over with Reset.
 */
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public interface ITargetProvider<TEntity> where TEntity : EntityType
    {
        bool GetNext(out Target<TEntity> target);
        void Reset();
    }
}
