/*
 * A pooled component that stores a 2D anchor position. The internal Reserve overload takes an
 * instance from the base Reserve and sets Anchor. OnPoolObjectReleased resets Anchor to default so
 * a reused instance carries no old anchor. GetChecksum returns the anchor's hash code.
 */
#region ========================================================================================================================================================================================

using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;

#endregion ========================================================================================================================================================================================

namespace Carbon.Simulation
{
    [RegisterPooledComponent(instanceCapacityHint:512)]
    public class StrafingComponent : PooledComponentBase<Sim, StrafingComponent>
    {
        public Vector2 Anchor;

        /// <summary>
        /// Use this overload rather than the bare Reserve, because a reserved instance's Anchor is
        /// otherwise whatever the release reset left.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static StrafingComponent Reserve(Vector2 anchor)
        {
            var strafingComponent = Reserve();
            
            strafingComponent.Anchor = anchor;
            
            return strafingComponent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Reset any reference types or state here
            Anchor = default;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            int checksum = 0;

            var temp = Anchor;
            // The checksum is exactly the Vector2 hash, since XOR with zero changes nothing.
            checksum ^= temp.GetHashCode(); 
            
            return checksum;
        }
    }
}
