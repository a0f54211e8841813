using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// What happened to an AI group: made, its tree installed or missing, an attack target set, a
    /// member found without its group; with the group and the other entity concerned (a member).
    /// </summary>
    public sealed class AIGroupEvent : SynchronousEvent<AIGroupEvent>
    {
        public enum EventType
        {
            Created,
            BehaviourTreeNoAttributes,
            AttackTargetSet,
            MemberMissingParent,
        }

        public EventType Type { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public Entity<Sim> AIGroup { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public Entity<Sim> Other { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AIGroupEvent GetEvent(EventType type, Entity<Sim> aiGroup, Entity<Sim> other)
        {
            AIGroupEvent ev = GetEvent();
            ev.Type = type;
            ev.AIGroup = aiGroup;
            ev.Other = other;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Type = default;
            AIGroup = Entity<Sim>.Invalid;
            Other = Entity<Sim>.Invalid;
        }
    }
}
