/*
 * Carries one notice that a caster's ability had autocast switched on or off. GetEvent takes an
 * instance from the event pool through New and fills its three properties. Clone goes through
 * GetEvent, so a copy is a separate pooled instance with the same values. On release the entity
 * and ability references are cleared; AutocastActive is left as it is, since GetEvent always
 * overwrites it.
 */
using Carbon.Attributes;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using System.Runtime.CompilerServices;
using Carbon.Simulation.Abilities;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.IO.Streams;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    #region Events

    public sealed class AbilityAutocastToggledEvent : ExternalEvent<AbilityAutocastToggledEvent>
    {
        /// <summary>
        /// The entity causing this event
        /// </summary>
        public Entity<Sim> CasterEntity { get; private set; }

        /// <summary>
        /// The Ability of the entity causing this event
        /// </summary>
        public AbilityAttributes Ability { get; private set; }

        /// <summary>
        /// Whether or not the ability has been set to autocast
        /// </summary>
        public bool AutocastActive { get; private set; }

        #region Methods

        public override AbilityAutocastToggledEvent Clone()
        {
            return GetEvent(CasterEntity, Ability, AutocastActive);
        }
        
        public static AbilityAutocastToggledEvent GetEvent(Entity<Sim> casterEntity, AbilityAttributes ability, bool autocastActive)
        {
            var evt = AbilityAutocastToggledEvent.New();
            evt.CasterEntity = casterEntity;
            evt.Ability = ability;
            evt.AutocastActive = autocastActive;

            return evt;
        }

        /// <summary>
        /// Dropping the references means a pooled event waiting for reuse keeps no caster entity or
        /// ability attributes reachable.
        /// </summary>
        protected override void OnEventReleased()
        {
            CasterEntity = Entity<Sim>.Null;
            Ability = null;
        }
        #endregion
    }
    #endregion
}
