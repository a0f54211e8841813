/*
 * A synchronous event naming a commander, the caster, a target and an ability id.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// A command of a task: the commander's caster uses the ability at the target.
    /// </summary>
    public sealed class CommandEvent : SynchronousEvent<CommandEvent>
    {
        public Entity<Sim> Commander { get; private set; }
        public Entity<Sim> Caster { get; private set; }
        public Target<Sim> Target { get; private set; }
        public AbilityHelper.AbilityID AbilityID { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CommandEvent GetEvent(Entity<Sim> commander, Entity<Sim> caster, Target<Sim> target, AbilityHelper.AbilityID abilityID)
        {
            // Each call constructs a new instance with all four properties set at once. The
            // setters are private, so code outside the class cannot change the properties
            // afterwards.
            return new CommandEvent { Commander = commander, Caster = caster, Target = target, AbilityID = abilityID };
        }
    }
}
