/*
 * Carries one entity as a pooled synchronous event asking for its ability face target to be reset.
 * GetEvent sets the entity on a blank instance from the base class's parameterless GetEvent, and
 * OnEventReleased defaults it.
 */
namespace Carbon.Simulation
{
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using System.Runtime.CompilerServices;

    #region ResetAbilityFaceTargetRequestEvent

    public sealed class ResetAbilityFaceTargetRequestEvent : SynchronousEvent<ResetAbilityFaceTargetRequestEvent>
    {
        public Entity<Sim> Entity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ResetAbilityFaceTargetRequestEvent GetEvent(Entity<Sim> entity)
        {
            var instance = GetEvent();
            instance.Entity = entity;
            return instance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            this.Entity = default;
        }
    }

    #endregion
}
