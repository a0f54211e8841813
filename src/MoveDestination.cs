/*
 * Holds where an entity is headed: a terminal position and an interim position, plus a flag about
 * how the interim value is read. Each position can be read and written as a full 3D vector or as a
 * 2D vector in the x-z plane. The 2D accessors map x to x and y to z and leave the height
 * untouched. Release zeroes both positions and clears the flag, and GetChecksum folds all three
 * into one int.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The MoveDestination is the component that describes where an entity wants to go.  For instance it's the location an Entity wants to reach
    /// if the Entity has been issued a 'Move' command.
    /// </summary>
    public sealed class MoveDestination : PooledComponentBase<Sim, MoveDestination>
    {
        public bool         TreatInterimAsDirection;

        Vector3             mTerminalPosition;
        Vector3             mInterimPosition;


        [MethodImpl( MethodImplOptions.NoInlining )]
        protected override void OnPoolObjectReleased()
        {
            mTerminalPosition =   Vector3.Zero;
            mInterimPosition =    Vector3.Zero;

            TreatInterimAsDirection =           false;
        }


        public Vector2 TerminalPosition2
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                // Returns the x and z of the stored position as the 2D vector's x and y; the
                // height is dropped.
                return mTerminalPosition.xz;
            }

            [MethodImpl( MethodImplOptions.NoInlining )]
            set
            {
                // Only x and z change: setting (3, 7) on a position of (1, 5, 2) gives (3, 5, 7),
                // keeping the height 5.
                mTerminalPosition.x =   value.x;
                mTerminalPosition.z =   value.y;
            }
        }


        public Vector3 TerminalPosition3
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return mTerminalPosition;
            }

            [MethodImpl( MethodImplOptions.NoInlining )]
            set
            {
                mTerminalPosition =   value;
            }
        }


        public Vector2 InterimPosition2
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return mInterimPosition.xz;
            }

            [MethodImpl( MethodImplOptions.NoInlining )]
            set
            {
                mInterimPosition.x =   value.x;
                mInterimPosition.z =   value.y;
            }
        }


        public Vector3 InterimPosition3
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return mInterimPosition;
            }

            [MethodImpl( MethodImplOptions.NoInlining )]
            set
            {
                mInterimPosition =   value;
            }
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        public int GetChecksum()
        {
            // XOR of the three hashes, so field order does not matter; equal terminal and interim
            // positions cancel each other out and leave only the flag's hash.
            return mTerminalPosition.GetHashCode() ^
                mInterimPosition.GetHashCode() ^
                TreatInterimAsDirection.GetHashCode();
        }
    }
}
