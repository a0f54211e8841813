/*
 * A pooled component that holds one fixed-point AngularSpeed, which starts at zero and is reset to
 * zero on release. GetChecksum hashes the raw fixed-point value, so the checksum follows the exact
 * stored bits rather than any rounded form.
 */
#region ========================================================================================================================================================================================

using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

#endregion ========================================================================================================================================================================================

namespace Carbon.Simulation
{
    [RegisterPooledComponent(instanceCapacityHint:5000)]
    public class SteeringComponent : PooledComponentBase<Sim, SteeringComponent>
    {
        public Real AngularSpeed = Real.Zero;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            AngularSpeed = Real.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            int checksum = 0;
            
            // XOR with the initial zero leaves this hash unchanged, so the checksum equals the
            // hash of Raw.
            var temp = AngularSpeed.Raw; 
            checksum ^= temp.GetHashCode(); 
            
            return checksum;
        }
    }
}
