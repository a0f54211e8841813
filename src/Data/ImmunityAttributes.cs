using Carbon.Core.Collections;
using Carbon.Core;
using Carbon.Core.Editor;
using Carbon.Core.Utility;
using Carbon.Simulation;
using Carbon.Attributes;

using LitJson;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Blanket immunity to status effects and to abilities, with exception lists for each.
    /// </summary>
    [AttributeType(RuntimeInstantiable = false)]
    [ComponentType(typeof(ImmunityComponent))]
    [UniqueElement(UniqueElementOptions.UniqueEntityFull)]
    [TechTreeSetting(Category = TechTreeCategory.Entities, Definition = "Stores information about what abilities and status effects this entity is immune to. Immunities are generally defensive as well.")]
    public sealed class ImmunityAttributes : EntityBlueprintElement, IPostProcessed
    {
        public ImmunityAttributes() : base()
        {
            IsImmuneToStatusEffects = false;
            // Exception lists start as empty arrays so that OnLoad can read their lengths without
            // a null check.
            StatusEffectsExceptions = EmptyArray<Reference<StatusEffectAttributes>>.Empty;
            IsImmuneToAbilities = false;
            AbilitiesExceptions = EmptyArray<Reference<AbilityAttributes>>.Empty;
        }

        [PropertyMetadata(
            Name = "Is Immune to Status Effects", // The display name on the property panel
            Category = "Immunity", // The category of the property on the property panel
            Description = "When true the entity will be immune to all status effects that are not listed in the exceptions list."
        )]
        public bool IsImmuneToStatusEffects { get; set; } 

        [PropertyMetadata(
            Name ="Status Effects Exceptions", // The display name on the property panel
            Category = "Immunity", // The category of the property on the property panel
            Description = "What Status Effects will still apply even when we have immunity on."
        )]
        public Reference<StatusEffectAttributes>[] StatusEffectsExceptions { get; set; }

        [PropertyMetadata(
            Name = "Is Immune to Abilities", // The display name on the property panel
            Category = "Immunity", // The category of the property on the property panel
            Description = "When true the entity will be immune to all abilities that are not listed in the exceptions list."
        )]
        public bool IsImmuneToAbilities { get; set; } 
        
        [PropertyMetadata(
            Name ="Abilities Exceptions", // The display name on the property panel
            Category = "Immunity", // The category of the property on the property panel
            Description = "What abilities will still execute even when we have immunity on."
        )]
        public Reference<AbilityAttributes>[] AbilitiesExceptions { get; set; }

        [PropertyMetadata(DisplayInPropertyPanel = false)]
        [JsonIgnore]
        [DirectCopyOnMigration]
        public SELRENEXHashSet<Suid> ExceptionsHash { get; set; }

        /// <summary>
        /// Status effect IDs and ability IDs share one set, so a lookup does not tell which list
        /// the ID came from.
        /// </summary>
        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
            var jsonLength = StatusEffectsExceptions.Length + AbilitiesExceptions.Length;
            // Sized to the total number of exceptions. Example: 3 status effects and 2 abilities
            // give a capacity of 5.
            ExceptionsHash = new SELRENEXHashSet<Suid>(jsonLength);
            
            foreach (Reference<StatusEffectAttributes> statusEffecttRef in StatusEffectsExceptions)
            {
                StatusEffectAttributes statrtEff = statusEffecttRef;
                ExceptionsHash.Add(statrtEff.ID);
            }
            
            foreach (Reference<AbilityAttributes> abilityRef in AbilitiesExceptions)
            {
                AbilityAttributes ability = abilityRef;
                ExceptionsHash.Add(ability.ID);
            }
        }
    }
}
