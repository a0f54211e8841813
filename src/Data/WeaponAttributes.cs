/*
 * Holds the data that defines a weapon as an editable blueprint element: what it does on a hit
 * (amount, operator, excluded vitals, area effect, on-hit actions), when it may fire (ranges), how
 * it cycles (windup, burst, grace, cooldown, reload, burst count) and how hits spread. The timing
 * values are stored unscaled, and the read-only Effective properties multiply them by AttackRate
 * on every read, so nothing derived needs refreshing after an edit. After loading, the attribute
 * database calls OnLoad, which clamps HitPositionScatter into [0,1]. The helper types here key
 * bone bindings by bone, restrict which trigger events can be chosen, and pair an armor type with
 * a damage modifier.
 */
using System;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Data;
using Carbon.Core.Events;
using Carbon.Core.Utility;
using Carbon.Core.Numerics.Q64;
using JsonIgnore = LitJson.JsonIgnore;
using JsonIgnoreAttribute = LitJson.JsonIgnoreAttribute;
using JsonProperty = LitJson.JsonElementAttribute;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Apart from the clamp in OnLoad, the setters in this class store whatever they are given, and
    /// the ValueRange attributes do not check values inside the setters.
    /// </summary>
    [AttributeType]
    public sealed class WeaponAttributes : EntityBlueprintElement, IPostProcessed, IBuffableReferencesProvider
    {
        private static readonly Real kDefaultHitPositionScatter = Real.One;
        private Reference<EntityBlueprint> m_Projectile;
        private Real m_Amount;
        private VitalsOperator m_Operator;
        private VitalsExclusionAttributes m_VitalsExclusionAttributes;
        private Real m_AttackRate;
        private AreaOfEffectActionProvider m_AreaOfEffect;
        private Real m_MaxRange;
        private Real m_MinRange;
        private bool m_IgnoreWeaponRange;
        private Real m_WindupTime;
        private Real m_BurstTime;
        private Real m_BurstGraceTime;
        private Real m_CooldownTime;
        private int m_Frequency;
        private Real m_ReloadTime;
        private int m_ShotsPerBurst;
        private WeaponDamageModifierAttributes[] m_DamageModifiers;
        private Reference<ActionProviderBase> m_OnHitAction;
        private Reference<ActionProviderBase> m_FiringEntityOnHitAction;
        /// <summary>
        /// Backs HitPositionScatter rather than a spread angle, and is the only value OnLoad
        /// changes.
        /// </summary>
        private Real m_ProjectileSpread;
        private Real m_ProjectileScatterRadius;

        /// <summary>
        /// Keyed by WeaponTriggerEventID, with the fired actions aimed at the entity holding the
        /// weapon, while the next collection aims them at the target.
        /// </summary>
        private EventTriggerCollection<WeaponTriggerEventID, WeaponSimEventTrigger> m_HolderEventTriggers;
        private EventTriggerCollection<WeaponTriggerEventID, WeaponSimEventTrigger> m_TargetEventTriggers;
        /// <summary>
        /// These are reported as buffable references only when WeaponBoneBindings holds at least
        /// one binding.
        /// </summary>
        private SkeletonInfo[] m_WeaponSkeletons;
        private bool m_IndependentHorizontalTurretAiming;
        private BoneBindingCollection m_BoneBindings;

        [PropertyMetadata(true, "Projectile", "Projectile", "If set, this weapon's attacks are simulated projectile entities rather than direct shots.")]
        public Reference<EntityBlueprint> Projectile
        {
            get => m_Projectile;
            set => m_Projectile = value;
        }

        [PropertyMetadata(true, "Amount", "Attack", "The value of damage or healing the weapon deals per bullet")]
        public Real Amount
        {
            get => m_Amount;
            set
            {
                m_Amount = value;
            }
        }

        [PropertyMetadata(true, "Operator", "Attack", "Whether the weapon damages or heals")]
        public VitalsOperator Operator
        {
            get => m_Operator;
            set => m_Operator = value;
        }
        
        [PropertyMetadata(true, "Vitals to be excluded", "Attack", "The collection of vitals that are not modified by this action")]
        public VitalsExclusionAttributes VitalsExclusionAttributes 
        {
            get => m_VitalsExclusionAttributes;
            set => m_VitalsExclusionAttributes = value;
        }

        /// <summary>
        /// Multiplies, rather than divides, each timing, so a larger value slows the weapon:
        /// WindupTime 2 with AttackRate 1.5 gives EffectiveWindupTime 3, and AttackRate 0 makes
        /// every effective timing zero.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Attack Rate", "Attack", "A multiplier that is applied to the weapon's timings (e.g. WindupTime, BurstTime, CooldownTime, and ReloadTime) that determines its rate of attack")]
        public Real AttackRate
        {
            get => m_AttackRate;
            set => m_AttackRate = value;
        }
        
        [PropertyMetadata(true, "Area of Effect Action", "Area Of Effect", "Area of effect attributes for the weapon. If set, the weapon performs splash damage/heal. Does not affect OnHitAction.")]
        public AreaOfEffectActionProvider AreaOfEffectAction
        {
            get => m_AreaOfEffect;
            set => m_AreaOfEffect = value;
        }
        
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Max Range", "Ranges", "The max distance in 2D at which the weapon can fire")]
        public Real MaxRange
        {
            get => m_MaxRange;
            set => m_MaxRange = value;
        }
        
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Min Range", "Ranges", "The min distance in 2D required for the weapon to fire")]
        public Real MinRange
        {
            get => m_MinRange;
            set => m_MinRange = value;
        }

        [PropertyMetadata(true, "Ignore Range", "Ranges", "Whether or not the Min and Max weapon ranges are ignored")]
        public bool IgnoreRange
        {
            get => m_IgnoreWeaponRange;
            set => m_IgnoreWeaponRange = value;
        }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Windup Time", "States", "Duration of the weapon before it can start its frequency cycle")]
        public Real WindupTime
        {
            get => m_WindupTime;
            set => m_WindupTime = value;
        }

        /// <summary>
        /// JsonIgnore on read and write keeps this derived value out of saved data, so it is
        /// recomputed from WindupTime and AttackRate on every read.
        /// </summary>
        [JsonIgnore(JsonIgnore.OnReadWrite)]
        [PropertyMetadata(false, "", "", "")]
        public Real EffectiveWindupTime => m_WindupTime * m_AttackRate;

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Burst Time", "States", "Duration of the weapon's burst, before it goes on cooldown.")]
        public Real BurstTime
        {
            get => m_BurstTime;
            set => m_BurstTime = value;
        }

        [JsonIgnore(JsonIgnore.OnReadWrite)]
        [PropertyMetadata(false, "", "", "")]
        public Real EffectiveBurstTime => m_BurstTime * m_AttackRate;
        
        /// <summary>
        /// Tests the unscaled BurstTime, so BurstTime 2 with AttackRate 0 gives EffectiveBurstTime
        /// 0 while InstantBurst stays false.
        /// </summary>
        [JsonIgnore(JsonIgnore.OnReadWrite)]
        [PropertyMetadata(false, "", "", "")]
        public bool InstantBurst => m_BurstTime.IsZero;
        
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Burst Grace Time", "States", "Duration of grace period where weapon can continue its existing burst after not being able to fire during the burst.")]
        public Real BurstGraceTime
        {
            get => m_BurstGraceTime;
            set => m_BurstGraceTime = value;
        }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Cooldown Time", "States", "Duration before the weapon can fire again after a burst.")]
        public Real CooldownTime
        {
            get => m_CooldownTime;
            set => m_CooldownTime = value;
        }

        [JsonIgnore(JsonIgnore.OnReadWrite)]
        [PropertyMetadata(false, "", "", "")]
        public Real EffectiveCooldownTime => m_CooldownTime * m_AttackRate;

        /// <summary>
        /// Zero has its own meaning here, exposed through ContinuousFire, rather than meaning the
        /// weapon never fires.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Frequency", "States", "The number of bursts fired before the weapon goes into reload. Set to 0 for beam behaviour.")]
        public int Frequency
        {
            get => m_Frequency;
            set => m_Frequency = value;
        }

        [JsonIgnore(JsonIgnore.OnReadWrite)]
        [PropertyMetadata(false, "", "", "")]
        public bool ContinuousFire => m_Frequency == 0;

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Reload Time", "States", "Duration before the weapon fires another frequency cycle.")]
        public Real ReloadTime
        {
            get => m_ReloadTime;
            set => m_ReloadTime = value;
        }

        [JsonIgnore(JsonIgnore.OnReadWrite)]
        [PropertyMetadata(false, "", "", "")]
        public Real EffectiveReloadTime => m_ReloadTime * m_AttackRate;

        /// <summary>
        /// The ValueRange minimum of 1 is only metadata, and the setter accepts 0 or a negative
        /// value unchanged.
        /// </summary>
        [ValueRange(MinValue = 1)]
        [PropertyMetadata(true, "Shots Per Burst", "States", "Number of shots fired over a duration of a burst.")]
        public int ShotsPerBurst
        {
            get => m_ShotsPerBurst;
            set => m_ShotsPerBurst = value;
        }

        /// <summary>
        /// The serialized key is "DamageModifier", not the property name, so renaming the property
        /// does not change saved data, but changing Name would stop existing data loading into this
        /// field.
        /// </summary>
        [PropertyMetadata(true, "Damage modification vs armor types", "Damage Modifier",
            "Damage modification done against different armor types")]
        [JsonProperty(Name = "DamageModifier")]
        public WeaponDamageModifierAttributes[] DamageModifiers
        {
            get => m_DamageModifiers;
            set => m_DamageModifiers = value;
        }

        [PropertyMetadata(true, "On Hit Action", "Actions", "The action for the weapon or projectile to perform when the weapon hits.")]
        public Reference<ActionProviderBase> OnHitAction
        {
            get => m_OnHitAction;
            set => m_OnHitAction = value;
        }

        [PropertyMetadata(true, "On Hit Action (Firing Entity)", "Actions", "The action for the firing entity to perform when the weapon hits.")]
        public Reference<ActionProviderBase> FiringEntityOnHitAction
        {
            get => m_FiringEntityOnHitAction;
            set => m_FiringEntityOnHitAction = value;
        }
        
        /// <summary>
        /// The [0,1] range is enforced only when OnLoad runs, so a value set afterwards, such as
        /// 1.5, stays as set until the next load.
        /// </summary>
        [ValueRange(MinValue = 0, MaxValue = 1)]
        [PropertyMetadata(true, "Entity Hit Grouping Percentage", "Scatter", "How tight the hit position grouping will be. A value of 0 means no scatter, value of 1 is very random. Range is [0,1]")]
        public Real HitPositionScatter
        {
            get => m_ProjectileSpread;
            set => m_ProjectileSpread = value;
        }
        
        /// <summary>
        /// Unlike HitPositionScatter, this value has no upper bound and is not clamped on load.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Projectile Scatter Radius", "Scatter", "The radius defines the circular ground area around the target and the higher its value, the more scattered projectiles will be randomized inside this area.")]
        public Real ProjectileScatterRadius
        {
            get => m_ProjectileScatterRadius;
            set => m_ProjectileScatterRadius = value;
        }

        [PropertyMetadata(true, "Holder Event Triggers", "Triggers", "The actions to trigger on the holder in response to weapon trigger events")]
        public EventTriggerCollection<WeaponTriggerEventID, WeaponSimEventTrigger> HolderEventTriggers
        {
            get => m_HolderEventTriggers;
            set => m_HolderEventTriggers = value;
        }

        [PropertyMetadata(true, "Target Event Triggers", "Triggers", "The actions to trigger on the target in response to weapon trigger events")]
        public EventTriggerCollection<WeaponTriggerEventID, WeaponSimEventTrigger> TargetEventTriggers
        {
            get => m_TargetEventTriggers;
            set => m_TargetEventTriggers = value;
        }

        /// <summary>
        /// Excluded from JSON in both directions, so these skeletons are not read from data files
        /// and must be filled in some other way before GetBuffableReferences can report them.
        /// </summary>
        [DirectCopyOnMigration]
        [JsonIgnore(JsonIgnore.OnReadWrite)]
        [PropertyMetadata(false, "", "", "")]
        public SkeletonInfo[] WeaponSkeletons
        {
            get => m_WeaponSkeletons;
            set => m_WeaponSkeletons = value;
        }
        
        [DirectCopyOnMigration]
        [JsonIgnore(JsonIgnore.OnReadWrite)]
        [PropertyMetadata(false, "", "", "")]
        public bool IndependentHorizontalTurretAiming
        {
            get => m_IndependentHorizontalTurretAiming;
            set => m_IndependentHorizontalTurretAiming = value;
        }

        [PropertyMetadata(true, "Weapon Bone Bindings", "Binding", "The bone bindings to be used to specify spawn locations for weapons")]
        public BoneBindingCollection WeaponBoneBindings
        {
            get => m_BoneBindings;
            set => m_BoneBindings = value;
        }

        /// <summary>
        /// Writes through the HitPositionScatter setter, so 1.5 becomes 1 and -0.2 becomes 0; the
        /// attribute database argument is not read.
        /// </summary>
        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
            // Do all the extra computations here
            HitPositionScatter = Real.Clamp(HitPositionScatter, 0, 1);
        }

        /// <summary>
        /// Adds every entry of m_WeaponSkeletons to the scratchpad, null entries included, but only
        /// when both the skeleton array and a non-empty bone binding collection exist; any missing
        /// piece adds nothing and does not throw.
        /// </summary>
        void IBuffableReferencesProvider.GetBuffableReferences(BBIHashSet<ObjectBase> scratchpad)
        {
            // The skeletons are referenced because they might be buffed through the weapon bones
            if (m_WeaponSkeletons != null && WeaponBoneBindings != null && WeaponBoneBindings.Collection != null && WeaponBoneBindings.Collection.Count > 0) 
            {
                for (int i = 0; i < m_WeaponSkeletons.Length; ++i) 
                {
                    scratchpad.Add(m_WeaponSkeletons[i]);
                }
            }
        }
    }

    /// <summary>
    /// Overrides EventID only to attach RestrictedEnumView, which excludes None, OnBurstGraceBegin
    /// and OnBurstGraceEnd from the choices; the getter and setter pass straight through to the
    /// base, so the stored value itself is not checked.
    /// </summary>
    public sealed class WeaponSimEventTrigger : SimEventTriggerBase<WeaponTriggerEventID>
    {
        [RestrictedEnumView(RestrictedEnumViewAttribute.RestrictionType.Exclude, typeof(WeaponTriggerEventID), WeaponTriggerEventID.None, WeaponTriggerEventID.OnBurstGraceBegin, WeaponTriggerEventID.OnBurstGraceEnd)]
        public override WeaponTriggerEventID EventID
        {
            get => base.EventID;
            set => base.EventID = value;
        }
    }

    /// <summary>
    /// Pairs one bindable bone with a list of positions, and the Bone value is the key
    /// BoneBindingCollection uses to look the pair up.
    /// </summary>
    public class BoneBindings
    {
        private BindableBones m_Bone;
        private Collection<Vector3> m_Locations;

        [PropertyMetadata(true, "Submesh type", "Submesh", "The type")]
        public BindableBones Bone 
        {
            get => m_Bone;
            set => m_Bone = value;
        }

        /// <summary>
        /// Marked AssetTransformLookup, and holds Vector3 positions tied to the chosen bone.
        /// </summary>
        [AssetTransformLookup]
        [PropertyMetadata(true, "Submesh bone", "Submesh", "The bone/renderer associated with this submesh type")]
        public Collection<Vector3> Locations 
        {
            get => m_Locations;
            set => m_Locations = value;
        }
    }

    /// <summary>
    /// Items are keyed by their Bone, so each bone stands for a single entry; changing an item's
    /// Bone after adding it means the stored key no longer matches what GetKeyForItem returns.
    /// </summary>
    public class BoneBindingCollection : KeyedCollection<BindableBones, BoneBindings>
    {
        /// <summary>
        /// Reads Bone from the item, so a null item throws NullReferenceException here.
        /// </summary>
        protected override BindableBones GetKeyForItem(BoneBindings item)
        {
            return item.Bone;
        }
    }

    /// <summary>
    /// One entry per armor type, which applies DamageModifier to a weapon's damage through
    /// DamageOperator when the target has that armor.
    /// </summary>
    public class WeaponDamageModifierAttributes
    {
        public const int kExpectedMaxDamageModifiersCount = 3;
        private Reference<ArmorTypeAttributes> m_ArmorType;
        private Real m_DamageModifier;
        private DamageModifierOperator m_Operator;

        /// <summary>
        /// RequiredReference marks the armor type as a reference that must be set, since an entry
        /// without one has no armor to match.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Armor type", "Armor", "Specifies against which armor type the weapons deals modified damage")]
        public Reference<ArmorTypeAttributes> ArmorType
        {
            get => m_ArmorType;
            set => m_ArmorType = value;
        }
        
        /// <summary>
        /// Only a lower bound of 0 is declared, so the modifier may exceed 1, and whether that
        /// raises or lowers damage depends on DamageOperator.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Damage Modifier", "Damage", "The damage modifier that will be applied with the Damage Operator")]
        public Real DamageModifier
        {
            get => m_DamageModifier;
            set => m_DamageModifier = value;
        }
        
        [PropertyMetadata(true, "Damage Operator", "Damage", "The operator to use when applying the Damage Modifier")]
        public DamageModifierOperator DamageOperator
        {
            get => m_Operator;
            set => m_Operator = value;
        }
    }
}
