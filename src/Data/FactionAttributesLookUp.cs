using System.Collections.Generic;

using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Editor;
using Carbon.Core.Pipeline;
using Carbon.Core.Editor.Validation;

using EditorAttributes = Carbon.Attributes.Editor;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Frontend lookup from each named faction to its attributes and building blueprints.
    /// </summary>
    [AttributeType(RuntimeInstantiable = false)]
    [TechTreeSetting(Definition = "Used to establish FactionAttributesLookUp", Category = TechTreeCategory.FrontEnd)]
    public class FactionAttributesLookUp : ObjectBase
    {
        public FactionAttributesLookUp() : base()
        {
            // Every faction reference starts empty, and every building list starts empty but not
            // null.
            GlobalRiskFaction = Reference.GetEmptyReference<FactionAttributes>();
            BlackListFaction = Reference.GetEmptyReference<FactionAttributes>();
            NewHorizonFaction = Reference.GetEmptyReference<FactionAttributes>();

            GlobalRiskFactionBuilding = new Collection<Reference<EntityBlueprint>>();
            BlackListFactionBuilding = new Collection<Reference<EntityBlueprint>>();
            NewHorizonFactionBuilding = new Collection<Reference<EntityBlueprint>>();
            // Battle Line buildings are not required, unlike the per-faction building lists.
            BattleLineBuilding = new Collection<Reference<EntityBlueprint>>();
        }

        [PropertyMetadata(
            Name = "Global Risk Faction", //The display name on the property panel
            Category = "Data", // The category of the property on the property panel
            Description = "The faction attribute reference about Global Risk")]
        public Reference<FactionAttributes> GlobalRiskFaction { get; set; }


        [PropertyMetadata(
            Name = "Black List Faction", //The display name on the property panel
            Category = "Data", // The category of the property on the property panel
            Description = "The faction attribute reference about Black List")]
        public Reference<FactionAttributes> BlackListFaction { get; set; }


        [PropertyMetadata(
            Name = "New Horizon Faction", //The display name on the property panel
            Category = "Data", // The category of the property on the property panel
            Description = "The faction attribute reference about New Horizon")]
        public Reference<FactionAttributes> NewHorizonFaction { get; set; }


        [PropertyMetadata(
            Name = "Global Risk Faction Building", // The display name on the property panel
            Category = "Building", // The category of the property on the property panel
            Description = "The faction attribute reference about Global Risk")]
        [RequiredReference]
        [Editor(typeof(EditorAttributes.BlueprintEditor), typeof(EditorAttributes.IReferenceEditor))]
        public Collection<Carbon.Attributes.Reference<EntityBlueprint>> GlobalRiskFactionBuilding { get; set; }


        [PropertyMetadata(
            Name = "Black List Faction Building", // The display name on the property panel
            Category = "Building", // The category of the property on the property panel
            Description = "The faction attribute reference about Black List")]
        [RequiredReference]
        [Editor(typeof(EditorAttributes.BlueprintEditor), typeof(EditorAttributes.IReferenceEditor))]
        public Collection<Reference<EntityBlueprint>> BlackListFactionBuilding { get; set; }


        [PropertyMetadata(
            Name = "New Horizon Faction Building", // The display name on the property panel
            Category = "Building", // The category of the property on the property panel
            Description = "The faction attribute reference about New Horizon")]
        [RequiredReference]
        [Editor(typeof(EditorAttributes.BlueprintEditor), typeof(EditorAttributes.IReferenceEditor))]
        public Collection<Reference<EntityBlueprint>> NewHorizonFactionBuilding { get; set; }


        [PropertyMetadata(
            Name = "Battle Line Buildings", // The display name on the property panel
            Category = "Building", // The category of the property on the property panel
            Description = "The building entity blueprints references used in Battle Line mode")]
        [Editor(typeof(EditorAttributes.BlueprintEditor), typeof(EditorAttributes.IReferenceEditor))]
        public Collection<Reference<EntityBlueprint>> BattleLineBuilding { get; set; }
    }
}
