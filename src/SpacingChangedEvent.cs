/*
 * Pooled external event reporting a commander and whether spacing is now enabled. GetEvent fills a
 * reserved instance, Clone copies both values into another one, and release resets them to None
 * and false.
 */
using System;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class SpacingChangedEvent : ExternalEvent<SpacingChangedEvent>
    {
        //--------------------------------------CONSTANTS----------------------------

        public const int kSpacingChangedPoolSize = 2;

        static SpacingChangedEvent()
        {
            // The pool size constant is public, so other code can read the same value that is
            // passed here.
            InitializePool(kSpacingChangedPoolSize);
        }

        //--------------------------------------DATA MEMBERS------------------------------------

        public Entity<Sim> Commander;
        public bool SpacingEnabled { get; private set; }

        //--------------------------------------CONSTRUCTORS------------------------------------

        [Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public SpacingChangedEvent() { }

        //--------------------------------------PUBLIC METHODS--------------------------------------

        public override SpacingChangedEvent Clone()
        {
            return GetEvent(Commander ,SpacingEnabled);
        }

        public static SpacingChangedEvent GetEvent(Entity<Sim> commander, bool spacingEnabled)
        {
            var instance = Reserve();
            // Commander is a public field that can be changed after this call, while
            // SpacingEnabled can only be set here.
            instance.Commander = commander;
            instance.SpacingEnabled = spacingEnabled;
            return instance;
        }

        protected override void OnEventReleased()
        {
            Commander = Entity<Sim>.None;
            SpacingEnabled = false;
        }
    }
}
