/*
 * Carries a request to give a Sim entity a host component, made up of its host attributes, unload
 * policy, three action providers and a suspension flag. GetEvent fills an instance from its
 * arguments, and since the setters are private that is the only place the values are set.
 * OnEventReleased resets all seven properties. Any of the three providers may be null.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Providers;

namespace Carbon.Simulation
{
    public sealed class AddHostComponentRequestEvent : SynchronousEvent<AddHostComponentRequestEvent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AddHostComponentRequestEvent GetEvent(Entity<Sim> entity, IHostAttributes hostAttributes,
            UnloadPolicy policy, ActionProviderBase onLoadAction, ActionProviderBase onUnloadAction, ActionProviderBase deathPenaltyAction, bool useSuspension)
        {
            // Every property is assigned below, so the returned event reflects only these
            // arguments, whatever the instance from NewEvent held before.
            var evt = NewEvent();
            evt.Entity = entity;
            evt.HostAttributes = hostAttributes;
            evt.Policy = policy;
            evt.OnLoadAction = onLoadAction;
            evt.OnUnloadAction = onUnloadAction;
            evt.DeathPenaltyAction = deathPenaltyAction;
            evt.UseSuspension = useSuspension;
            return evt;
        }

        public Entity<Sim> Entity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public IHostAttributes HostAttributes { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public UnloadPolicy Policy { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public ActionProviderBase OnLoadAction { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public ActionProviderBase OnUnloadAction { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public ActionProviderBase DeathPenaltyAction { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public bool UseSuspension { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Value-type properties return to their defaults and references to null, so a released
            // event keeps no entity, attributes or action provider reachable.
            Entity = default(Entity<Sim>);
            HostAttributes = null;
            Policy = default(UnloadPolicy);
            DeathPenaltyAction = null;
            OnLoadAction = null;
            OnUnloadAction = null;
            UseSuspension = default(bool);
        }
    }
}
