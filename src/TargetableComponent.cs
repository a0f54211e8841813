using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Marks an entity that can be targeted: its attack target priority, which picks the list of
    /// its commander's target collection it stands in, and whether it stands there now. Attached
    /// when the entity is announced as targetable (its interaction attributes say so).
    /// </summary>
    public sealed class TargetableComponent : PooledComponentBase<Sim, TargetableComponent>
    {
        /// <summary>
        /// A flag the target partition sets and reads in place.
        /// </summary>
        public struct Flag
        {
            public bool Value;
        }

        public byte Priority;

        /// <summary>
        /// Set while the entity stands in the list of its priority.
        /// </summary>
        public Flag PriorityExists;

        public Flag IsSuspendedFacet;
        public Flag IsSuspendedCommander;

        /// <summary>
        /// Counts the changes to the entity's place in the target collections.
        /// </summary>
        public int Dirty;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            Priority = 0;
            PriorityExists.Value = false;
            IsSuspendedFacet.Value = false;
            IsSuspendedCommander.Value = false;
            Dirty = 0;
        }
    }
}
