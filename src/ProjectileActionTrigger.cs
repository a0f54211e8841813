/*
 * Holds the data a projectile action trigger passes to its action: a context with an orientation,
 * and parameters naming the projectile entity.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// The orientation comes through IOrientationActionContext, the same shape the weapon, lifetime
    /// and starting-actions contexts use.
    /// </summary>
    public class ProjectileActionTriggerContext : IActionTriggerContext, IOrientationActionContext
    {
        public Orientation2 Orientation { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }

    public struct ProjectileActionTriggerParameters
    {
        public readonly Entity<Sim> ProjectileEntity;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProjectileActionTriggerParameters(Entity<Sim> projectileEntity)
        {
            ProjectileEntity = projectileEntity;
        }
    }
}
