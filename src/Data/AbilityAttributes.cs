/*
 * Holds the data that defines one ability for the simulation: how it casts and lasts, the tech and
 * requirements that gate it, how it targets and at what range, its costs, UI text, presentation
 * references and the values the AI reads. Most members are plain properties over private fields,
 * tagged with PropertyMetadata for display and with ValueRange or JsonIgnore where a value is
 * bounded or derived. Several read-only members compute from that stored state instead of holding
 * their own: flag checks, the target count, whether upkeep costs exist and the AbilityMask the AI
 * groups abilities by, which the & operator then tests against a caller's mask. The run-time
 * methods take an entity and check whether it holds the ability and whether a target is usable, or
 * add and remove a caster-and-ability payload on tracked target entities. Produce and Built create
 * their objects on first read and return those same objects afterwards.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using LitJson;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation.Data {
    [AttributeType]
    public class AbilityAttributes : AbilityObjectBase, IPostProcessed {
        [PropertyMetadata(true, "Actions - On Cast", "Actions - On Cast",
             "Set of actions performed by the caster when the ability is cast.")]
        public Reference<ActionProviderBase> OnCastActions {
            get { return m_onCastActions; }
            set { m_onCastActions = value; }
        }

        [PropertyMetadata(true, "Flags", "Casting", "Flags for the ability")]
        public AbilityFlags Flags {
            get { return m_flags; }
            set { m_flags = value; }
        }

        [JsonIgnore(JsonIgnore.Both)]
        [PropertyMetadata(false, "", "", "")]
        public bool HasCastWithoutInterrupting {
            // Enum.HasFlag is true only when every bit of CastWithoutInterrupting is set in
            // m_flags, and JsonIgnore on both directions keeps this derived value out of saved
            // data.
            get { return m_flags.HasFlag(AbilityFlags.CastWithoutInterrupting); }
        }

        [JsonIgnore(JsonIgnore.Both)]
        [PropertyMetadata(false, "", "", "")]
        public bool HasStickyRecast {
            // Derived from m_flags the same way as HasCastWithoutInterrupting, so changing Flags
            // is the only way to change it.
            get { return m_flags.HasFlag(AbilityFlags.StickyRecast); }
        }

        /// <summary>
        /// The blacklist keeps the Uninitialized, Idle, Cooldown and Locked states out of the
        /// values this enum view offers, so only states during an active cast can be chosen as
        /// uninterruptible.
        /// </summary>
        [RestrictedEnumView(RestrictedEnumViewAttribute.RestrictionType.Blacklist,
        typeof(AbilityStateFlags),
            AbilityStateFlags.Uninitialized, AbilityStateFlags.Idle, AbilityStateFlags.Cooldown, AbilityStateFlags.Locked)]
        [PropertyMetadata(true, "Uninterruptible State Flags", "Casting", "Flags for the ability")]
        public AbilityStateFlags UninterruptibleStateFlags {
            get { return m_uninterruptibleStateFlags; }
            set { m_uninterruptibleStateFlags = value; }
        }

        [PropertyMetadata(true, "Ability Cast Type", "Casting", "Specifies whether the ability can be cast via input")]
        public AbilityCastType CastType {
            get { return m_castType; }
            set { m_castType = value; }
        }

        [PropertyMetadata(true, "Cast Lifetime", "Casting", "The lifetime type of the ability's activation state (i.e. what happens after casting).")]
        public AbilityCastLifetime Lifetime {
            get { return m_lifetime; }
            set { m_lifetime = value; }
        }

        [PropertyMetadata(true, "Application Type", "Casting",
            "Specifies who is acted upon by the action (e.g. the caster vs. the targets, if ability is targeted)")]
        public AbilityApplicationType ApplicationType {
            get { return m_applicationType; }
            set { m_applicationType = value; }
        }

        [PropertyMetadata(true, "Ability Autocast Flags", "Casting", "Specifies whether the ability can be autocast and other autocast behaviour flags")]
        public AbilityAutocastFlags AutocastFlags {
            get { return m_autocastFlags; }
            set { m_autocastFlags = value; }
        }

        [PropertyMetadata(true, "Autocast Blocking", "Casting", "Specifies whether the ability blocks autocasting of other abilities")]
        public AbilityAutocastBlockFlags AutocastBlockingFlags {
            get { return m_autocastBlockingFlags; }
            set { m_autocastBlockingFlags = value; }
        }

        [PropertyMetadata(true, "Ability Caster Selection", "Casting", "Specifies what casters are chosen when issuing an order to cast the ability")]
        public AbilityCasterSelection CasterSelection {
            get { return m_casterSelection; }
            set { m_casterSelection = value; }
        }

        /// <summary>
        /// ReadOnly(true) from System.ComponentModel makes property grids show this value as
        /// read-only, even though the setter stays usable from code and by deserialization.
        /// </summary>
        [ReadOnly(true)]
        [PropertyMetadata(true, "Ability Caster Selection - Best Caster Type", "Casting",
             "Specifies the criterion by which the best caster is chosen, if the ability's AbilityCasterSelection is set to BestCaster")]
        public AbilityBestCasterType BestCasterType
        {
            get { return m_bestCasterType; }
            set { m_bestCasterType = value; }
        }

        [PropertyMetadata(true, "Use Formation", "Casting", "Whether or not a formation should be arranged for this ability.")]
        public bool UseEntitySpacing
        {
            get { return m_useEntitySpacing; }
            set { m_useEntitySpacing = value; }
        }

        [PropertyMetadata(true, "Cast Time", "Casting",
            @"
        Duration in seconds that must be elapsed after activating the ability in order to successfully apply its effects.
        Once cast time has started, it cannot be cancelled by the player, except by death of the caster."
        )]
        [ValueRange(MinValue = 0)]
        public Real CastTime {
            get { return m_castTime; }
            set { m_castTime = value; }
        }

        [PropertyMetadata(true, "Use Channel Time Override", "Duration",
            @"
        If set, the value of ChannelTime will be used as the duration of the ability's execution time, overriding the actual execution time of the ability's action.
        Only applies when either Lifetime is Finite or the ability is a toggle."
        )]
        public bool UseChannelTimeOverride
        {
            get { return m_useChannelTimeOverride; }
            set { m_useChannelTimeOverride = value; }
        }

        [PropertyMetadata(true, "Channel Time", "Duration",
            @"
        Duration in seconds that the ability's execution lasts for, which must be elapsed in order for all of the ability's actions to successfully finish.
        While channelling, the ability may be interrupted, and the caster may or may not be allowed to perform other actions.
        Only applies when UseChannelTimeOverride is true, and either Lifetime is Finite or the ability is a toggle."
        )]
        [ValueRange(MinValue = 0)]
        public Real ChannelTime
        {
            get { return m_channelTime; }
            set { m_channelTime = value; }
        }

        [PropertyMetadata(true, "Required Tech", "Requirements - Availability - Tech",
             @"
        Tech that is required before the ability is available.
        All techs in this list must be obtained first.
        Button is disabled if these requirements are not met.")]
        public Reference<TechAttributes>[] RequiredTech {
            get { return m_requiredTech; }
            set { m_requiredTech = value; }
        }

        [PropertyMetadata(true, "Unlocking Tech", "Requirements - Availability - Tech",
             @"
        Tech that is required before the ability is available. 
        Any tech in this list will unlock the ability once all RequiredTech are satisfied.
        Button is disabled if these requirements are not met.")]
        public Reference<TechAttributes>[] UnlockingTech
        {
            get { return m_unlockingTech; }
            set { m_unlockingTech = value; }
        }

        [PropertyMetadata(true, "Level", "Requirements - Availability - Tech",
            "Where the ability's tech is unlocked: for every entity of the kind, or (Equippable) on the one entity that equips it.")]
        public AbilityLevel Level { get; set; }

        [PropertyMetadata(true, "Activation Requirement", "Requirements - Activation",
             @"
        Requirements that must be satisfied by the caster before the ability can be activated
        (e.g. execute immediately if non-targeted, or enter targeting mode if targeted).
        Button is disabled if these requirements are not met.")]
        public Reference<RequirementBase> ActivationRequirement {
            get { return m_castRequirement; }
            set { m_castRequirement = value; }
        }

        [PropertyMetadata(true, "Upkeep Requirement", "Requirements - Upkeep",
            @"
        Requirements that must be satisfied by the caster while the ability is activated
        in order for the ability to remain activated.")]
        public Reference<RequirementBase> UpkeepRequirement
        {
            get { return m_upkeepRequirement; }
            set { m_upkeepRequirement = value; }
        }

        [PropertyMetadata(true, "Autocast Activation Requirement", "Requirements - Activation",
            @"
        Requirements that must be satisfied by the caster before the ability can be autocasted. Does not affect manual cast.")]
        public Reference<RequirementBase> AutocastActivationRequirement {
            get { return m_autocastActivationRequirement; }
            set { m_autocastActivationRequirement = value; }
        }

        [PropertyMetadata(true, "Ignore Silence", "Requirements - Activation - Silence",
            "If true, this ability will ignore silence")]
        public bool IgnoreSilence {
            get { return m_ignoreSilence; }
            set { m_ignoreSilence = value; }
        }

        [PropertyMetadata(true, "Target Selection", "Targeting",
            "Specifies how the ability selects its targets")]
        public AbilityTargetSelection TargetSelection {
            get { return m_targetSelection; }
            set { m_targetSelection = value; }
        }

        [PropertyMetadata(true, "Target Input Count", "Targeting",
            "Specifies how many targets are required for the ability to cast")]
        public AbilityTargetInput TargetInput {
            get { return m_targetInput; }
            set { m_targetInput = value; }
        }

        /// <summary>
        /// Derived from TargetInput and never serialized; reading it is the only path that runs the
        /// DEBUG check on the count.
        /// </summary>
        [JsonIgnore(JsonIgnore.Both)]
        [PropertyMetadata(false, "", "", "")]
        public int TargetInputCount {
            get {
                // Conditional("DEBUG") removes this whole call, argument evaluation included, from
                // other builds, so there ToTargetCount runs only once, on the next line.
                AssertCorrectTargetInputCount(m_targetInput, m_targetInput.ToTargetCount());

                return m_targetInput.ToTargetCount();
            }
        }

        [PropertyMetadata(true, "Target Input Source", "Targeting",
            "Specifies how targets are acquired, if targets are required for the ability to cast (i.e. TargetInput is not NoTarget)")]
        public AbilityTargetInputSource TargetInputSource {
            get { return m_targetInputSource; }
            set { m_targetInputSource = value; }
        }

        [PropertyMetadata(true, "Target Filters", "Targeting",
            "Determines what the ability can target, if the ability requires targets")]
        public Reference<TargetFilterAttributes> TargetFilters {
            get { return m_targetFilters; }
            set { m_targetFilters = value; }
        }

        [PropertyMetadata(true, "Automatic Target Finder Attributes", "Targeting",
            "Determines what the ability can target automatically, if the ability requires targets to be found automatically")]
        public Reference<TargetFinderAttributesBase> AutomaticTargetFinderAttributes
        {
            get { return m_automaticTargetFinderAttributes; }
            set { m_automaticTargetFinderAttributes = value; }
        }

        [PropertyMetadata(true, "Get in range to cast", "Targeting - Range",
            "If set, the entity will get in the minimum range to the target before casting the ability. The UseRangeLimits flag also needs to be set!")]
        public bool GetInRangeToCast
        {
            get { return m_getInRangeToCast; }
            set { m_getInRangeToCast = value; }
        }

        [PropertyMetadata(true, "Use Ability Range Limits", "Targeting - Range",
            "Specifies whether to respect or ignore the minimum and maximum range values")]
        public bool UseRangeLimits {
            get { return m_useRangeLimits; }
            set { m_useRangeLimits = value; }
        }

        [PropertyMetadata(true, "Minimum Range", "Targeting - Range",
            "Specifies the minimum range required to use the ability")]
        [ValueRange(MinValue = 0)]
        public Real MinimumRange {
            get { return m_minimumRange; }
            set { m_minimumRange = value; }
        }

        [PropertyMetadata(true, "Maximum Range", "Targeting - Range",
            "Specifies the maximum range at which this ability may be used")]
        [ValueRange(MinValue = 0)]
        public Real MaximumRange {
            get { return m_maximumRange; }
            set { m_maximumRange = value; }
        }

        [PropertyMetadata(true, "Hotkey", "UI", "Hotkey for the Ability")]
        public string Hotkey {
            get { return m_hotkey; }
            set { m_hotkey = value; }
        }

        [PropertyMetadata(true, "Tooltip", "UI",
            "The text to display when showing a tooltip.")]
        public ParameterizedTooltipAttributes Tooltip {
            get { return m_tooltip; }
            set { m_tooltip = value; }
        }

        [PropertyMetadata(true, "Duration To Show", "UI",
            "The text to display when showing a duration.")]
        public ParameterizedTooltipAttributes ShownDuration {
            get { return m_shownDuration; }
            set { m_shownDuration = value; }
        }

        [PropertyMetadata(true, "Cooldown Time Initial", "Costs",
            "Duration in seconds before the ability can be cast for the first time after being created.")]
        [ValueRange(MinValue = 0)]
        public Real CooldownTimeInitial {
            get { return m_cooldownTimeInitial; }
            set { m_cooldownTimeInitial = value; }
        }

        [PropertyMetadata(true, "Cooldown Time", "Costs",
            "Duration in seconds between casts of the ability.")]
        [ValueRange(MinValue = 0)]
        public Real CooldownTime {
            get { return m_cooldownTime; }
            set { m_cooldownTime = value; }
        }

        [PropertyMetadata(true, "Activation Costs", "Costs",
             @"
        Inventory costs that must be satisfied by the caster before the ability can be activated
        (e.g. execute immediately if non-targeted, or enter targeting mode if targeted).
        Button is NOT disabled if these costs are not met.")]
        public InventoryCostCollection InventoryCosts {
            get { return m_inventoryCosts; }
            set { m_inventoryCosts = value; }
        }

        [PropertyMetadata(true, "Upkeep Costs", "Costs", "Inventory costs that must be satisfied for the ability to remain active.")]
        public UpkeepCostCollection UpkeepCosts {
            get { return m_upkeepCosts; }
            set { m_upkeepCosts = value; }
        }

        /// <summary>
        /// Derived from UpkeepCosts: whether the ability pays any upkeep while it is active.
        /// </summary>
        [JsonIgnore(JsonIgnore.Both)]
        [PropertyMetadata(false, "", "", "")]
        public bool HasUpkeepCosts {
            // A null collection and an empty one both give false; the Count check runs only after
            // the null check has passed.
            get { return m_upkeepCosts != null && m_upkeepCosts.Count > 0; }
        }

        /// <summary>
        /// Adds the techs the ability needs (its required tech, all of which must be completed)
        /// to the list.
        /// </summary>
        public void GetAbilityRelevantTech(Collection<TechAttributes> techs) {
            // A null array, as when no required tech was set, leaves the list untouched instead of
            // throwing.
            if (m_requiredTech == null) {
                return;
            }
            for (int i = 0; i < m_requiredTech.Length; ++i) {
                techs.Add(m_requiredTech[i]);
            }
        }

        [PropertyMetadata(true, "Stateful Event trigger", "Event trigger",
            "The state-based effects to trigger for start/end in response to ability trigger events")]
        public Collection<AbilityStatefulEventTrigger> StatefulEventTriggers
        {
            get { return m_statefulEventTriggers; }
            set { m_statefulEventTriggers = value; }
        }

        [PropertyMetadata(true, "Ability View Attributes", "Presentation", "The presentation-specific attributes for the ability (e.g. UI and VFX/SFX), excluding button attributes.")]
        public Reference<ObjectBase> AbilityViewAttributes
        {
            get { return m_abilityViewAttributes; }
            set { m_abilityViewAttributes = value; }
        }

        [PropertyMetadata(true, "Info View Attributes", "Presentation", "The UI display attributes for this ability (e.g. Name, Description, Icon)")]
        public Reference<ObjectBase> InfoViewAttributes
        {
            get { return m_infoViewAttributes; }
            set { m_infoViewAttributes = value; }
        }

        [PropertyMetadata(true, "Facing Policy", "Presentation", "Determines whether the caster turns to face the target when this ability is cast (if targeted).")]
        public AbilityFacingPolicy FacingPolicy
        {
            get { return m_facingPolicy; }
            set { m_facingPolicy = value; }
        }

        /// <summary>
        /// Empty on purpose for this type: loading needs no fix-ups from the attribute database,
        /// and the explicit implementation still satisfies the interface.
        /// </summary>
        void IPostProcessed.OnLoad(Attributes.IAttributeDatabase attributeDB) {
        }

        [Conditional("DEBUG")]
        static void AssertCorrectTargetInputCount(AbilityTargetInput targetInput, int targetInputCount)
        {
            // DualTarget and any value not listed pass without a check; NoTarget must map to 0
            // targets and SingleTarget to 1, so an enum that returned, say, 2 for SingleTarget
            // would fail the assert in DEBUG builds.
            switch (targetInput) {
                case AbilityTargetInput.DualTarget:
                    break;
                case AbilityTargetInput.NoTarget:
                    Debug.Assert(targetInputCount == 0);
                    break;
                case AbilityTargetInput.SingleTarget:
                    Debug.Assert(targetInputCount == 1);
                    break;
            }
        }

        /// <summary>
        /// Backing fields for the properties above, in the same order; nothing here validates them,
        /// so bounds such as ValueRange apply only where that attribute is enforced.
        /// </summary>
        Reference<ActionProviderBase> m_onCastActions;
        AbilityFlags m_flags;
        AbilityStateFlags m_uninterruptibleStateFlags;
        AbilityCastType m_castType;
        AbilityCastLifetime m_lifetime;
        AbilityApplicationType m_applicationType;
        AbilityAutocastFlags m_autocastFlags;
        AbilityAutocastBlockFlags m_autocastBlockingFlags;
        AbilityCasterSelection m_casterSelection;
        AbilityBestCasterType m_bestCasterType;
        bool m_useEntitySpacing;
        Real m_castTime;
        bool m_useChannelTimeOverride;
        Real m_channelTime;
        Reference<TechAttributes>[] m_requiredTech;
        Reference<TechAttributes>[] m_unlockingTech;
        /// <summary>
        /// Backs ActivationRequirement despite its different name.
        /// </summary>
        Reference<RequirementBase> m_castRequirement;
        Reference<RequirementBase> m_upkeepRequirement;
        Reference<RequirementBase> m_autocastActivationRequirement;
        bool m_ignoreSilence;
        AbilityTargetSelection m_targetSelection;
        AbilityTargetInput m_targetInput;
        AbilityTargetInputSource m_targetInputSource;
        Reference<TargetFilterAttributes> m_targetFilters;
        Reference<TargetFinderAttributesBase> m_automaticTargetFinderAttributes;
        bool m_getInRangeToCast;
        bool m_useRangeLimits;
        Real m_minimumRange;
        Real m_maximumRange;
        string m_hotkey;
        ParameterizedTooltipAttributes m_tooltip;
        ParameterizedTooltipAttributes m_shownDuration;
        Real m_cooldownTimeInitial;
        Real m_cooldownTime;
        InventoryCostCollection m_inventoryCosts;
        UpkeepCostCollection m_upkeepCosts;
        Collection<AbilityStatefulEventTrigger> m_statefulEventTriggers;
        Reference<ObjectBase> m_abilityViewAttributes;
        Reference<ObjectBase> m_infoViewAttributes;
        AbilityFacingPolicy m_facingPolicy;

        /// <summary>
        /// What the AI reads of an ability's area: which of its influence maps the area marks, the
        /// behaviours that look it up, and the area's shape and largest size.
        /// </summary>
        [PropertyMetadata(true, "Influence Map Type", "AI", "The influence map an area of this ability marks for the AI.")]
        public InfluenceMapType AbilityInfluenceMapType {
            get { return m_abilityInfluenceMapType; }
            set { m_abilityInfluenceMapType = value; }
        }

        [PropertyMetadata(true, "Behaviours Tags", "AI", "The behaviours whose team influence maps hold this ability's areas.")]
        public string[] BehavioursTags {
            // A null backing array, the default when nothing was set, is read as an empty array,
            // so callers can loop without a null check; the setter stores null as given.
            get { return m_behavioursTags ?? System.Array.Empty<string>(); }
            set { m_behavioursTags = value; }
        }

        [PropertyMetadata(true, "Target Area Type", "AI", "The shape of the area the ability affects around its target.")]
        public TargetAreaType TargetAreaType {
            get { return m_targetAreaType; }
            set { m_targetAreaType = value; }
        }

        /// <summary>
        /// The metadata treats 0 as no area, but Mask decides its AOE bit from TargetAreaType
        /// alone, not from this radius.
        /// </summary>
        [PropertyMetadata(true, "Area Radius Max", "AI", "The largest radius of a circular area (0: the ability has no area).")]
        [ValueRange(MinValue = 0)]
        public Real AreaRadiusMax {
            get { return m_areaRadiusMax; }
            set { m_areaRadiusMax = value; }
        }

        [PropertyMetadata(true, "Area Rectangle Length Max", "AI", "The largest width and length of a rectangular area.")]
        public Vector2 AreaRectangleLengthMax {
            get { return m_areaRectangleLengthMax; }
            set { m_areaRectangleLengthMax = value; }
        }

        /// <summary>
        /// The entity can invoke the ability when its ability collection holds it.
        /// </summary>
        public bool CanInvoke(Carbon.Core.Entities.Entity<Sim> entity) {
            // False both when the entity has no AbilityCollectionComponent and when its collection
            // lacks this ability; the component lookup runs first, so Contains is never called on
            // a missing component.
            return entity.TryGetComponent(out AbilityCollectionComponent abilities) && abilities.Abilities.Contains(this);
        }

        /// <summary>
        /// A target the ability can be invoked at: a valid target, and an entity target that is
        /// alive.
        /// </summary>
        public bool IsTargetValid(Carbon.Core.Entities.Entity<Sim> entity, Target<Sim> target) {
            // The entity parameter is not read. A target that is not an entity, such as a point,
            // passes on TargetIsValid alone; an entity target also needs TargetEntity.IsValid, and
            // the || skips that check for non-entity targets.
            return target.TargetIsValid && (!target.UseTargetEntity || target.TargetEntity.IsValid);
        }

        /// <summary>
        /// The AI tracks the targets its entity invokes the ability at: a tracked target is kept in
        /// the target entity's AI ability targets (with the caster and the ability) until tracking
        /// stops.
        /// </summary>
        public void ModifyTargetTracking(Carbon.Core.Entities.Entity<Sim> entity, Collection<Target<Sim>> targets, bool track) {
            // Each target is handled on its own, so one target that is skipped does not stop the
            // rest; an empty collection changes nothing.
            for (int i = 0; i < targets.Count; ++i) {
                Target<Sim> target = targets[i];
                // Targets are skipped when invalid, not aimed at an entity, on an entity without
                // AIAbilityTargetComponent, or when that component's Abilities is null; the checks
                // run left to right, so TargetEntity is only read for entity targets.
                if (!target.TargetIsValid || !target.UseTargetEntity || !target.TargetEntity.TryGetComponent(out AIAbilityTargetComponent tracked) || tracked.Abilities == null) {
                    continue;
                }
                // Untracking builds a fresh payload from the same caster and this ability, so it
                // removes the entry that tracking added for that caster-and-ability pair.
                var payload = new AIAbilityTargetPayload(entity, this);
                if (track) {
                    tracked.Abilities.Add(payload);
                }
                else {
                    tracked.Abilities.Remove(payload);
                }
            }
        }

        [PropertyMetadata(true, "Affected Target Types", "AI", "The kinds of entity the ability affects.")]
        public AffectedTargetType AffectedTargetTypes {
            get { return m_affectedTargetTypes; }
            set { m_affectedTargetTypes = value; }
        }

        [PropertyMetadata(true, "Ability Type", "AI", "What the ability does, as the AI's group orders sort abilities.")]
        public AbilityType Type {
            get { return m_abilityType; }
            set { m_abilityType = value; }
        }

        /// <summary>
        /// Whether the ability is cast by itself (autocast).
        /// </summary>
        public bool IsAuto => (m_autocastFlags & AbilityAutocastFlags.Autocast) != 0;

        /// <summary>
        /// The kinds the ability is of, for the AI's groups.
        /// </summary>
        public AbilityMask Mask {
            get {
                AbilityMask mask = AbilityMask.None;
                // The manual and automatic bits both come from this one flag, so an ability never
                // gets both ConstantInitialManual and ConstantPersistentAutomaticAOE.
                bool autocast = (m_autocastFlags & AbilityAutocastFlags.Autocast) != 0;
                if (!autocast) {
                    mask |= AbilityMask.ConstantInitialManual;
                }
                // Autocast alone is not enough for the AOE bit: an autocast ability whose
                // TargetAreaType is None, and whose TargetSelection is Caster, gets only
                // LocalTargetSelf.
                if (autocast && m_targetAreaType != TargetAreaType.None) {
                    mask |= AbilityMask.ConstantPersistentAutomaticAOE;
                }
                // Independent of the autocast branches, so a manual ability targeting its caster
                // gives ConstantInitialManual | LocalTargetSelf.
                if (m_targetSelection == AbilityTargetSelection.Caster) {
                    mask |= AbilityMask.LocalTargetSelf;
                }
                return mask;
            }
        }

        /// <summary>
        /// The ability's number: its id.
        /// </summary>
        public static explicit operator int(AbilityAttributes ability) {
            // A null ability gives 0, the same number as any ability whose ID converts to 0;
            // otherwise the ID's uint value is cast to int.
            return ability == null ? 0 : (int)ability.ID.ToUInt32();
        }

        /// <summary>
        /// No kind of ability (a mask for the AI's groups).
        /// </summary>
        public new static readonly AbilityMask None = AbilityMask.None;

        /// <summary>
        /// These aliases let callers write, for example, ability &amp;
        /// AbilityAttributes.LocalTargetSelf and pass the result to code expecting an AbilityMask.
        /// </summary>
        public static readonly AbilityMask ConstantInitialManual = AbilityMask.ConstantInitialManual;
        public static readonly AbilityMask ConstantPersistentAutomaticAOE = AbilityMask.ConstantPersistentAutomaticAOE;
        public static readonly AbilityMask LocalTargetSelf = AbilityMask.LocalTargetSelf;

        /// <summary>
        /// The ability's kinds among those of the mask.
        /// </summary>
        public static AbilityMask operator &(AbilityAttributes ability, AbilityMask mask) {
            // A null ability gives None instead of throwing; otherwise the computed Mask is
            // intersected, so a manual self-targeting ability & LocalTargetSelf gives
            // LocalTargetSelf, and & ConstantPersistentAutomaticAOE gives None.
            return ability == null ? AbilityMask.None : ability.Mask & mask;
        }

        /// <summary>
        /// The ability's activations as the AI sees them: the target finders each reads its
        /// targets from.
        /// </summary>
        public AbilityActivation[] Activations {
            // As with BehavioursTags, a null backing array reads as empty, and the setter stores
            // whatever it is given.
            get { return m_activations ?? System.Array.Empty<AbilityActivation>(); }
            set { m_activations = value; }
        }

        AbilityActivation[] m_activations;
        /// <summary>
        /// How far the ability reaches, and how many of its orders the AI keeps in flight.
        /// </summary>
        public Real Range => m_maximumRange;

        /// <summary>
        /// The ability as the AI's army production holds it (an ability whose data is this), and
        /// what the ability builds as the AI's infrastructure reads it: its tags and its task target.
        /// </summary>
        public Ability Produce => m_produce ??= new Ability { Attributes = this };
        Ability m_produce;

        /// <summary>
        /// Created empty on first read in the same way as Produce, then cached in m_built.
        /// </summary>
        public AbilityBuiltInfo Built => m_built ??= new AbilityBuiltInfo();
        AbilityBuiltInfo m_built;

        [PropertyMetadata(true, "Maximum In Flight", "AI", "How many orders of the ability the AI keeps in flight.")]
        public int MaximumInFlight {
            // Plain stored value with no lower bound, so 0 or a negative count is kept as given.
            get { return m_maximumInFlight; }
            set { m_maximumInFlight = value; }
        }

        /// <summary>
        /// What a production ability makes, what it costs before it can be used, and the tags
        /// the AI sorts abilities by.
        /// </summary>
        [PropertyMetadata(true, "Blueprint", "AI", "The blueprint a production ability makes.")]
        public Reference<EntityBlueprint> Blueprint {
            get { return m_blueprint; }
            set { m_blueprint = value; }
        }

        /// <summary>
        /// Reads the same field as InventoryCosts, so the two properties return the same
        /// collection.
        /// </summary>
        public InventoryCostCollection PreReqCost => m_inventoryCosts;

        [PropertyMetadata(true, "Tags", "AI", "The tags the AI sorts the ability by.")]
        public Reference<Tag>[] Tags {
            // A null backing array reads as an empty array, so loops over Tags need no null check.
            get { return m_tags ?? System.Array.Empty<Reference<Tag>>(); }
            set { m_tags = value; }
        }

        /// <summary>
        /// What the AI's infrastructure manager reads of an ability: its identity, the tags its
        /// target must carry, when its effect is processed, the blueprint name it targets and how
        /// many casters it takes.
        /// </summary>
        public AbilityHelper.AbilityID AbilityID { get; set; }

        public TargetingHelper.EntityTag TargetTag { get; set; }

        public TargetingHelper.EffectProcessType EffectProcessType { get; set; }

        public string TargetKey { get; set; }

        /// <summary>
        /// Defaults to 1 caster until set, while the other auto-properties here start at their type
        /// defaults.
        /// </summary>
        public int CasterCount { get; set; } = 1;

        /// <summary>
        /// Backing fields for the AI-facing properties above; unlike the editor-only fields, three
        /// of them, the tags, behaviour tags and activations, are read through getters that replace
        /// null with an empty array.
        /// </summary>
        Reference<EntityBlueprint> m_blueprint;
        Reference<Tag>[] m_tags;
        int m_maximumInFlight;
        AbilityType m_abilityType;
        AffectedTargetType m_affectedTargetTypes;
        InfluenceMapType m_abilityInfluenceMapType;
        string[] m_behavioursTags;
        TargetAreaType m_targetAreaType;
        Real m_areaRadiusMax;
        Vector2 m_areaRectangleLengthMax;
    }
}
