using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// The construction ID of a construction site, drawn when its construction was requested
    /// (<see cref="ConstructionHelper.ConstructionIDGenerator"/>); its constructors' queues key the
    /// site by it.
    /// </summary>
    public class ConstructionIDComponent : PooledComponentBase<Sim, ConstructionIDComponent>
    {
        public uint ConstructionID;

        /// <summary>
        /// The site's construction ID; its global ID when it has none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static uint GetConstructionID(Entity<Sim> site)
        {
            return site.TryGetComponent(out ConstructionIDComponent component) ? component.ConstructionID : site.GlobalId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            ConstructionID = ConstructionHelper.kInvalidConstructionID;
        }
    }
}
