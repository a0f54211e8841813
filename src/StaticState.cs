using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A building's or mover's states the anchors are taken from: its place while static, grounded
    /// or roosted (the building it roosts at).
    /// </summary>
    public sealed class StaticState<TEntity> where TEntity : EntityType
    {
        public Entity<TEntity> Embryo;
    }
}
