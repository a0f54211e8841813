/*
 * Builds an event that names a target sim entity and carries a lookup collection given by the
 * caller. GetEvent takes an instance from Reserve and assigns both properties before returning it,
 * so the caller gets it filled and ready to raise.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics;
using Carbon.Core.Pipeline;
using Carbon.Core.Events;
using Carbon.Attributes;
using Carbon.Actions;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class SetModelMaterialByDiplomacyStateEvent : ExternalEvent<SetModelMaterialByDiplomacyStateEvent>
    {
        public Entity<Sim> TargetEntity { get; private set; }
        /// <summary>
        /// Unlike TargetEntity this has a public setter, so whoever holds the event can replace the
        /// lookup after GetEvent.
        /// </summary>
        public SetModelMaterialByDiplomacyStateActionProvider.DiplomacyStateMaterialKeyedCollection MaterialOverrideLookup { get; set; }

        /// <summary>
        /// The lookup is stored as given, with no null check.
        /// </summary>
        public static SetModelMaterialByDiplomacyStateEvent GetEvent(Entity<Sim> targetEntity, SetModelMaterialByDiplomacyStateActionProvider.DiplomacyStateMaterialKeyedCollection materialOverrideLookup)
        {
            SetModelMaterialByDiplomacyStateEvent ev = Reserve();
            ev.TargetEntity = targetEntity;
            ev.MaterialOverrideLookup = materialOverrideLookup;
            return ev;
        }
    }
}
