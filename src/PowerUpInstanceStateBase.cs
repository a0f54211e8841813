/*
 * Gives each concrete instance state one static shared Instance, made with its parameterless
 * constructor, and a checksum based on its type name; ChangeState callers pass that Instance.
 */
using Carbon.Core.Pooling;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public abstract class PowerUpInstanceStateBase<TPowerUpState> : BasePowerUpInstanceState
        where TPowerUpState : PowerUpInstanceStateBase<TPowerUpState>, new()
    {
        public static readonly TPowerUpState Instance = new TPowerUpState();

        #region IChecksumable Implementation
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetChecksum()
        {
            // Every object of the concrete type yields this same value.
            return Instance.GetType().Name.GetHashCode();
        }
        #endregion

    }
}
