using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Creation data for simulation entities. Position and orientation are only used when their Has
    /// flags are set; an entity with no parent is placed only where a position is given.
    /// </summary>
    public struct SimCreationPayload : IParentProvider<Sim>
    {
        public Entity<Sim> CommanderEntity;

        public bool HasPosition;
        public Vector3 Position;

        public bool HasOrientation;
        public Orientation2 Orientation;

        private Entity<Sim> mParentEntity;
        public Entity<Sim> ParentEntity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mParentEntity; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.mParentEntity = value; }
        }
    }
}
