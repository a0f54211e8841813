using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Trigger context for weapon triggers. Orientation may include spread, unlike
    /// ShotDirectionNormalized.
    /// </summary>
    public class WeaponActionTriggerContext : IActionTriggerContext, IOrientationActionContext
    {
        public Orientation2 Orientation { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }

    public struct WeaponActionTriggerParameters
    {
        /// <summary>
        /// The shot direction should not be confused with <see cref="WeaponActionTriggerContext.Orientation"/> because
        /// the shot direction is the direction of the weapon shot without the influence of spread.
        /// </summary>
        public readonly Vector3 ShotDirectionNormalized;

        /// <summary>
        /// The direction is stored as given. The caller must pass a normalized vector, because the
        /// field name promises one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WeaponActionTriggerParameters(Vector3 shotDirectionNormalized)
        {
            ShotDirectionNormalized = shotDirectionNormalized;
        }
    }
}
