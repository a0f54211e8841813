/*
 * Holds two pooled events. ToggleSpacingEvent is synchronous and names the commander whose spacing
 * is toggled. ToggleShieldShaderEvent is external and carries an entity, glow and grid colours,
 * and an enable flag. Each is filled by its own GetEvent from a reserved pool instance and reset
 * when released back to the pool.
 */
using System;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// This is a synchronous event meaning it is blocking.
    /// </summary>
    public sealed class ToggleSpacingEvent : SynchronousEvent<ToggleSpacingEvent>
    {
        //--------------------------------------PROPERTIES--------------------------------------

        public Entity<Sim> Commander { get; private set; }

        //--------------------------------------CONSTRUCTORS------------------------------------

        [Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public ToggleSpacingEvent() { }

        //--------------------------------------PUBLIC METHODS--------------------------------------

        public static ToggleSpacingEvent GetEvent(Entity<Sim> commander)
        {
            // ToggleSpacingEvent has no Clone, unlike the external event below.
            var instance = Reserve();
            instance.Commander = commander;
            return instance;
        }

        protected override void OnEventReleased()
        {
            Commander = Entity<Sim>.None;
        }
    }

    public sealed class ToggleShieldShaderEvent : ExternalEvent<ToggleShieldShaderEvent>
    {
        //--------------------------------------CONSTANTS----------------------------

        static ToggleShieldShaderEvent()
        {
            // The shield event pool is set up in the static constructor, once before the type is
            // first used.
            InitializePool(960);
        }

        //--------------------------------------PROPERTIES--------------------------------------

        public Entity<Sim> Entity { get; private set; }
        public Colour GlowColour { get; private set; }
        public Colour GridColour { get; private set; }
        public bool Enable { get; private set; }

        //--------------------------------------CONSTRUCTORS------------------------------------

        [Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public ToggleShieldShaderEvent() { }

        //--------------------------------------PUBLIC METHODS--------------------------------------

        public override ToggleShieldShaderEvent Clone()
        {
            // Clone copies all four values into a separately reserved instance.
            return GetEvent(Entity, GlowColour, GridColour, Enable);
        }

        public static ToggleShieldShaderEvent GetEvent(Entity<Sim> entity, Colour glowColour, Colour gridColour, bool enable)
        {
            var instance = Reserve();
            instance.Entity = entity;
            instance.GlowColour = glowColour;
            instance.GridColour = gridColour;
            instance.Enable = enable;
            return instance;
        }

        protected override void OnEventReleased()
        {
            Entity = Entity<Sim>.None;
            // Colours reset to white rather than to a zero value, so a reused instance holds white
            // until GetEvent sets new colours.
            GlowColour = Colour.White;
            GridColour = Colour.White;
            Enable = false;
        }
    }
}
