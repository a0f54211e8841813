/*
 * Applies tech unlocks to tech trees from four kinds of events: a direct change to one tech,
 * unlocking whole blueprints, unlocking the roster a commander's player slot brought, and
 * unlocking listed abilities. Blueprint and roster unlocks break down into abilities, and
 * abilities into the techs they require. Each tech change ends in ModifyTech, which gets or adds
 * the owner's TechTreeComponent and hands the change to TechTreeHelpers. Entity-level changes also
 * reach the tree's realization entities. Each tick every tree's techs are written to the
 * consistency record, and initialization first destroys entities that carry an
 * InvalidTechQuantityComponent.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pipeline;
using Carbon.Simulation.Data;
using Carbon.Extensions;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed partial class TechTreeProcessor : SimProcessorBase
    {
        private static readonly Name sTechStateLabel = nameof(sTechStateLabel);
        private static readonly Name sTechAttrsLabel = nameof(sTechAttrsLabel);
        private static readonly Name sTechQuantityLabel = nameof(sTechQuantityLabel);

        public static int kInvalidTechProductionID;
        private const int kExpectedAmountOfTechs = 5;

        /// <summary>
        /// A shared scratch list, cleared and refilled by each PopulateTechScratchpad overload; its
        /// contents last only until the next fill.
        /// </summary>
        private readonly Core.Collections.Collection<TechAttributes> mTechScratchpad;
        /// <summary>
        /// Cached so that each tick's query reuses one delegate.
        /// </summary>
        private readonly Action<Entity<Sim>, IConsistencyRecord> mChecksumTechTreeStateDelegate;

        private IEventBroadcaster mEventBroadcaster;

        /// <summary>
        /// The session, whose player slots hold the rosters.
        /// </summary>
        private SimulationBase mSimulation;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TechTreeProcessor()
            : base(SimProfilerCategory.Other, nameof(TechTreeProcessor))
        {
            mTechScratchpad = new Core.Collections.Collection<TechAttributes>(kExpectedAmountOfTechs);
            mChecksumTechTreeStateDelegate = ChecksumTechTreeState;
        }

        /// <summary>
        /// The production-lock handlers (TechTreeProcessor.ProductionLocks.cs) subscribe here.
        /// </summary>
        partial void SubscribeProductionLocks();

        /// <summary>
        /// A partial method that no part of the class implements is removed together with its
        /// calls.
        /// </summary>
        partial void UnsubscribeProductionLocks();

        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // The entities are gathered into an array before any of them is destroyed.
            Entity<Sim>[] invalidTechEntities = entityProcess.EntitySystem.Query().HasAll<InvalidTechQuantityComponent>().ToArray();

            for (int i = 0, iMax = invalidTechEntities.Length; i < iMax; i++)
            {
                entityProcess.EntitySystem.DestroyEntity(invalidTechEntities[i]);
            }

            mEventBroadcaster = entityProcess;
            // The as cast leaves mSimulation null for any other kind of process, and roster
            // lookups then find no units.
            mSimulation = entityProcess as SimulationBase;

            mEventBroadcaster.Subscribe<ModifyTechEvent<Sim>>(ModifyTechLockoutEventHandler);
            mEventBroadcaster.Subscribe<UnlockTechForEntityBlueprintsEvent>(UnlockTechForEntityBlueprintsEventHandler);
            mEventBroadcaster.Subscribe<UnlockAllTechForRosterEvent>(UnlockAllTechForRosterEventHandler);
            mEventBroadcaster.Subscribe<UnlockTechForAbilityEvent>(UnlockAbilityEventHandler);
            SubscribeProductionLocks();
        }

        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mTechScratchpad.Release();

            mEventBroadcaster.Unsubscribe<ModifyTechEvent<Sim>>(ModifyTechLockoutEventHandler);
            mEventBroadcaster.Unsubscribe<UnlockTechForEntityBlueprintsEvent>(UnlockTechForEntityBlueprintsEventHandler);
            mEventBroadcaster.Unsubscribe<UnlockAllTechForRosterEvent>(UnlockAllTechForRosterEventHandler);
            mEventBroadcaster.Unsubscribe<UnlockTechForAbilityEvent>(UnlockAbilityEventHandler);
            UnsubscribeProductionLocks();
        }

        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            entityProcess.EntitySystem.Query().HasAll<TechTreeComponent<Sim>>().Do(mChecksumTechTreeStateDelegate, consistencyRecord);
        }

        private static void ChecksumTechTreeState(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            TechTreeComponent<Sim> techTree = entity.GetComponent<TechTreeComponent<Sim>>();

            // Goes through states in EnumWrapperExt.techState order and through techs by index
            // within each state. Each entry adds its state and then its tech checksum; instance
            // counts are not included, and an empty tree adds nothing.
            for (int i = 0; i < EnumWrapperExt.techState.Length; i++)
            {
                TechState techState = EnumWrapperExt.techState[i];
                SortedCollection<TechAttributes, int> techStateList = techTree.TechStateToTechDictionary[techState];

                for (int j = 0, jMax = techStateList.Count; j < jMax; j++)
                {
                    consistencyRecord.AddElement(sTechStateLabel, (int)techState);
                    consistencyRecord.AddElement(sTechAttrsLabel, techStateList.GetKeyAtIndex(j).GetChecksum());
                }
            }
        }


        private void UnlockTechForEntityBlueprint(Entity<Sim> commander, EntityBlueprint blueprint)
        {
            // The blueprint's ability collection stands for its tech row: the abilities it gains
            // after it is made are taken, those of its Completed stage it starts with.
            BlueprintAbilities csvEntity = new BlueprintAbilities(blueprint);
            // This version's roster holds blueprints, not roster units, so the tech goes to the
            // commander.
            Entity<Sim> techOwner = commander;

            // Abilities taken on later unlock at entity level, and any ability that needs no tech
            // is skipped.
            for (int i = 0; i < csvEntity.takeSkillIds.Count; i++)
            {
                AbilityAttributes abilityAttributes = csvEntity.takeSkillIds[i];

                if (AbilityUnlockedByDefault(abilityAttributes))
                {
                    continue;
                }

                UnlockTechForAbility(techOwner, abilityAttributes, TechTreeLevel.Entity);
            }

            for (int j = 0; j < csvEntity.startWithSkillIds.Count; j++)
            {
                AbilityAttributes startAbilityAttributes = csvEntity.startWithSkillIds[j];

                if (AbilityUnlockedByDefault(startAbilityAttributes))
                {
                    continue;
                }

                TechTreeLevel techLevel;

                // An equippable start ability unlocks at instance level and then again at entity
                // level; every other start ability unlocks at entity level only.
                if (startAbilityAttributes.Level == AbilityLevel.Equippable)
                {
                    techLevel = TechTreeLevel.Instance;
                }
                else
                {
                    techLevel = TechTreeLevel.Entity;
                }

                UnlockTechForAbility(techOwner, startAbilityAttributes, techLevel);

                if (techLevel == TechTreeLevel.Instance)
                {
                    UnlockTechForAbility(techOwner, startAbilityAttributes, TechTreeLevel.Entity);
                }
            }
        }

        private void UnlockTechForAbility(Entity<Sim> entity, AbilityAttributes ability, TechTreeLevel techTreeLevel)
        {
            // A null owner changes nothing.
            if (entity.IsNull())
            {
                return;
            }

            // Entity-level abilities other than Produce ignore the requested level. The
            // realization entities get their dependencies unlocked, the owner gets UnlockTech, and
            // then the realizations are activated. Reading RealizationEntities adds a tech tree to
            // the entity when it had none.
            if (ability.Level == AbilityLevel.Entity && ability.Type != AbilityType.Produce)
            {
                foreach (Entity<Sim> realizationEntity in TechTreeComponent<Sim>.GetOrAddTechTreeComponent(entity).RealizationEntities)
                {
                    ModifyTech(realizationEntity, ability, ModificationOperation.UnlockTechDependencies);
                }

                ModifyTech(entity, ability, ModificationOperation.UnlockTech);

                foreach (Entity<Sim> realizationEntity in TechTreeComponent<Sim>.GetOrAddTechTreeComponent(entity).RealizationEntities)
                {
                    ModifyTech(realizationEntity, ability, ModificationOperation.Activate);
                }

                return;
            }

            // For other abilities, Entity level combines UnlockTechDependencies with UnlockTech
            // and Instance level combines it with UnlockInstanceTech, in one call per required
            // tech.
            ModifyTech(entity,
                ability,
                techTreeLevel == TechTreeLevel.Entity
                    ? ModificationOperation.UnlockTechDependencies | ModificationOperation.UnlockTech
                    : ModificationOperation.UnlockTechDependencies | ModificationOperation.UnlockInstanceTech);

            if (techTreeLevel == TechTreeLevel.Entity)
            {
                // At entity level each realization entity gets the same unlock, and through this
                // recursion so do its own realization entities.
                foreach (Entity<Sim> entityBase in TechTreeComponent<Sim>.GetOrAddTechTreeComponent(entity).RealizationEntities)
                {
                    UnlockTechForAbility(entityBase, ability, TechTreeLevel.Entity);
                }
            }

            // Activation of the owner comes after its unlock and after the realizations are done.
            ModifyTech(entity, ability, ModificationOperation.Activate);
        }

        private void ModifyTechLockoutEventHandler(ModifyTechEvent<Sim> ev)
        {
            if (ev.TechOwner.IsNull())
            {
                return;
            }

            // A fake tech is a production's lock (TechTreeProcessor.ProductionLocks.cs): it holds
            // the production's tech on the tree while it is queued or produced.
            if (ev.TechIsFake)
            {
                ModifyProductionLock(ev.TechOwner, ev.TechAttributes, ev.TechModifyOperation);
            }
            else
            {
                ModifyTech(ev.TechOwner, ev.TechAttributes, ev.TechModifyOperation);
                UnlockTechForProducedItems(ev);
            }

            // A fake tech stops after its production lock is changed; everything below applies
            // only to real techs.
            if (ev.TechIsFake)
            {
                return;
            }

            TechTreeLevel techLevel;

            // techLevel equals the tech's level when that level is Entity or Instance. For any
            // other level the comparison below differs and the handler stops there.
            if (ev.TechAttributes.Level == TechTreeLevel.Entity)
            {
                techLevel = TechTreeLevel.Entity;
            }
            else
            {
                techLevel = TechTreeLevel.Instance;
            }

            // Entity-level techs that are not Produce get the same operation on each realization
            // entity.
            if (ev.TechAttributes.Level == TechTreeLevel.Entity && ev.TechAttributes.AbilityType != AbilityType.Produce)
            {
                Core.Collections.Collection<Entity<Sim>> realizationEntities = TechTreeComponent<Sim>.GetOrAddTechTreeComponent(ev.TechOwner).RealizationEntities;

                for (int i = 0, iMax = realizationEntities.Count; i < iMax; i++)
                {
                    ModifyTech(realizationEntities[i], ev.TechAttributes, ev.TechModifyOperation);
                }
            }

            // The comparison uses !=, so only an operation that is exactly UnlockTech continues. A
            // combination such as UnlockTechDependencies | UnlockTech stops here.
            if (ev.TechModifyOperation != ModificationOperation.UnlockTech || techLevel != ev.TechAttributes.Level)
            {
                return;
            }

            // Uses the TechAttributes overload of PopulateTechScratchpad. Each entry it holds is
            // unlocked as an ability, equippable ones at instance level.
            PopulateTechScratchpad(ev.TechAttributes);

            for (int i = 0, iMax = mTechScratchpad.Count; i < iMax; i++)
            {
                AbilityAttributes attributes = mTechScratchpad[i].RefParse<AbilityAttributes>();

                UnlockTechForAbility(ev.TechOwner, attributes, attributes.Level == AbilityLevel.Equippable ? 
                    TechTreeLevel.Instance : TechTreeLevel.Entity);
            }
        }

        private void UnlockTechForEntityBlueprintsEventHandler(UnlockTechForEntityBlueprintsEvent ev)
        {
            for (int i = 0, iMax = ev.Blueprints.Count; i < iMax; i++)
            {
                EntityBlueprint technologiesForEntity = ev.Blueprints[i];

                UnlockTechForEntityBlueprint(
                    ev.Commander,
                    technologiesForEntity);
            }
        }

        private void UnlockAllTechForRosterEventHandler(UnlockAllTechForRosterEvent ev)
        {
            // The principal's commander (the principal itself when it is one) is the tree the
            // roster's techs go to.
            Entity<Sim> commanderEntity = ev.Entity.Has<Commander<Sim>>() ? ev.Entity : CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(ev.Entity);

            // The units of the roster the commander's player slot brought into the session.
            PlayerLoadoutRosterItem[] spawns = RosterUnitsOf(commanderEntity);

            for (int i = 0; i < spawns.Length; i++)
            {
                // The roster item's blueprint is used when it is set; otherwise the blueprint is
                // looked up by ItemID. An item that yields neither, or that has no simulation to
                // look in, is skipped.
                EntityBlueprint callback = spawns[i].BlueprintItem ?? mSimulation?.AttributeDB.GetObject<EntityBlueprint>(spawns[i].ItemID);

                if (callback == null)
                {
                    continue;
                }

                UnlockTechForEntityBlueprint(commanderEntity, callback);
            }
        }

        private void UnlockAbilityEventHandler(UnlockTechForAbilityEvent ev)
        {
            foreach (EntityAbilityUnlock entityAbility in ev.EntityAbilities)
            {
                TechTreeLevel techLevel;

                // Instance level is used only for equippable abilities that the unlock asks for at
                // instance level.
                if (entityAbility.Ability.Level == AbilityLevel.Equippable && entityAbility.UnlockAtInstanceLevel)
                {
                    techLevel = TechTreeLevel.Instance;
                }
                else
                {
                    techLevel = TechTreeLevel.Entity;
                }

                // A Commander-level event unlocks on the ability owner's commander; any other
                // level unlocks on the owner itself.
                UnlockTechForAbility(ev.TechTreeLevel == TechTreeLevel.Commander ? CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(ev.AbilityOwner) : ev.AbilityOwner, entityAbility.Ability, techLevel);
            }
        }

        private void PopulateTechScratchpad(AbilityAttributes abilityAttributes)
        {
            mTechScratchpad.Clear();

            // An ability stands on the tree as the techs it requires; this version's abilities
            // have no superset chain.
            abilityAttributes.GetAbilityRelevantTech(mTechScratchpad);
        }

        private void UnlockTechForEntity(Entity<Sim> entity, bool isSatisfiedByAny)
        {
            // Techs enter Available when any requirement is satisfied and Unavailable otherwise.
            TechState techState = isSatisfiedByAny ? TechState.Available : TechState.Unavailable;
            TechTreeProcessor.TechAddParameters addParameters = new TechTreeProcessor.TechAddParameters(entity, techState);

            for (int i = 0, iMax = mTechScratchpad.Count; i < iMax; i++)
            {
                // A tech newly added to the tree is activated. One the tree already held is
                // released instead, and its existing state is kept.
                if (AddTechToTree(mTechScratchpad[i], addParameters))
                {
                    ModifyTech(addParameters.Entity, mTechScratchpad[i], ModificationOperation.Activate);
                }
                else
                {
                    mTechScratchpad[i].Release();
                }
            }
        }

        private void ModifyTech(Entity<Sim> techOwner, TechAttributes techAttributes, ModificationOperation techModification)
        {
            // The first change to an entity's tech creates its tree.
            TechTreeComponent<Sim> techTree = TechTreeComponent<Sim>.GetOrAddTechTreeComponent(techOwner);
            TechTreeHelpers.ModifyTech(techOwner, techTree, techAttributes, techModification, mEventBroadcaster);
        }

        /// <summary>
        /// An ability is changed on the tree through the techs it requires, each by the operation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ModifyTech(Entity<Sim> techOwner, AbilityAttributes ability, ModificationOperation techModification)
        {
            // An ability without a required-tech list changes nothing, and null entries in the
            // list are skipped.
            Reference<TechAttributes>[] requiredTech = ability?.RequiredTech;
            if (requiredTech == null)
            {
                return;
            }

            for (int i = 0; i < requiredTech.Length; i++)
            {
                TechAttributes techAttributes = requiredTech[i];
                if (techAttributes != null)
                {
                    ModifyTech(techOwner, techAttributes, techModification);
                }
            }
        }

        /// <summary>
        /// An ability that requires no tech is available without any unlock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool AbilityUnlockedByDefault(AbilityAttributes abilityAttributes)
        {
            // A null ability also counts as unlocked by default, so callers skip it.
            return abilityAttributes == null || abilityAttributes.RequiredTech == null || abilityAttributes.RequiredTech.Length == 0;
        }

        /// <summary>
        /// The superset chain of a tech: this version's techs name no supersets, so it is empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PopulateTechScratchpad(TechAttributes techAttributes)
        {
            mTechScratchpad.Clear();
        }

        /// <summary>
        /// The tree owner and the state a tech enters its tree in.
        /// </summary>
        private readonly struct TechAddParameters
        {
            public readonly Entity<Sim> Entity;
            public readonly TechState TechState;

            public TechAddParameters(Entity<Sim> entity, TechState techState)
            {
                Entity = entity;
                TechState = techState;
            }
        }

        /// <summary>
        /// The tech joins the owner's tree in the given state (one short of completed, so nothing
        /// that requires it is told); false when the tree holds it already.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AddTechToTree(TechAttributes techAttributes, TechAddParameters addParameters)
        {
            TechTreeComponent<Sim> techTree = TechTreeComponent<Sim>.GetOrAddTechTreeComponent(addParameters.Entity);
            if (techTree.GetTechState(techAttributes) != null)
            {
                return false;
            }

            // With no previous state, RegisterTech stores a count of one and marks the tree's
            // cached available techs stale.
            techTree.RegisterTech(techAttributes, addParameters.TechState);
            return true;
        }

        /// <summary>
        /// The units of the roster that the commander's player slot brought into the session;
        /// none when the session has no slot of the commander's id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PlayerLoadoutRosterItem[] RosterUnitsOf(Entity<Sim> commanderEntity)
        {
            Commander<Sim> commander = commanderEntity.GetComponent<Commander<Sim>>();
            PlayerLoadoutSlot[] loadouts = mSimulation?.Settings?.PlayerLoadouts;
            // No commander component, or no loadout list, gives an empty roster.
            if (commander == null || loadouts == null)
            {
                return Array.Empty<PlayerLoadoutRosterItem>();
            }

            for (int i = 0; i < loadouts.Length; i++)
            {
                // The first slot whose SlotID matches is used, and a slot with no units gives an
                // empty array.
                if (loadouts[i].SlotID == commander.SlotID)
                {
                    return loadouts[i].Roster.Units ?? Array.Empty<PlayerLoadoutRosterItem>();
                }
            }

            return Array.Empty<PlayerLoadoutRosterItem>();
        }

        /// <summary>
        /// A blueprint's abilities as its tech row: those listed for its Completed stage it starts
        /// with, those of its other stages it takes on later.
        /// </summary>
        private sealed class BlueprintAbilities
        {
            public readonly System.Collections.Generic.List<AbilityAttributes> takeSkillIds = new System.Collections.Generic.List<AbilityAttributes>();
            public readonly System.Collections.Generic.List<AbilityAttributes> startWithSkillIds = new System.Collections.Generic.List<AbilityAttributes>();

            public BlueprintAbilities(EntityBlueprint blueprint)
            {
                // A null blueprint, or one without an ability collection, leaves both lists empty.
                AbilityCollectionAttributes abilityCollection = blueprint?.GetElement<AbilityCollectionAttributes>();
                if (abilityCollection?.AbilitiesCollection == null)
                {
                    return;
                }

                foreach (AbilitiesForLifetimeStage abilitiesForLifetimeStage in abilityCollection.AbilitiesCollection)
                {
                    AbilityForLifetimeStageEntry[] entries = abilitiesForLifetimeStage.AbilityForLifetimeStageEntryArray;
                    if (entries == null)
                    {
                        continue;
                    }

                    for (int i = 0; i < entries.Length; i++)
                    {
                        // Only valid references that resolve to AbilityAttributes are kept, in the
                        // order listed.
                        if (entries[i].Ability.IsValid && entries[i].Ability.Resolved is AbilityAttributes ability)
                        {
                            (abilitiesForLifetimeStage.LifetimeStage == EntityLifetimeStage.Completed ? startWithSkillIds : takeSkillIds).Add(ability);
                        }
                    }
                }
            }
        }

    }
}
