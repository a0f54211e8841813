/*
 * Holds the building entity recorded for a roosted entity of any type.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class RoostedState<TEntity> where TEntity : EntityType
    {
        public Entity<TEntity> BuildingEntity;
    }
}
