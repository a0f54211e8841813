using System;
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.Diagnostics;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Logging;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Core;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Queues and carries out kill requests, and applies damage and healing to an entity's vitals
    /// through pooled transactions.
    /// </summary>
    /// <remarks>
    /// The vitals are the inventories that the game's vitals track (VitalsAttributes.TrackingInventory),
    /// in the order GameAttributes.VitalAttributes lists them: damage goes top down, modified by the
    /// weapon's WeaponDamageModifierAttributes against the target's armor type where the vital uses
    /// damage modifiers. An entity whose vitals are all emptied by a change that can kill is queued
    /// to die, as is one named by a TriggerEntityKillRequestEvent; the queue is carried out once a
    /// tick: the entities are flagged dead (lifetime stage Shutdown), reported in one
    /// EntitiesKilledEvent and despawned.
    /// </remarks>
    public sealed class VitalsProcessor : SimProcessorBase, IUse<GameAttributes>
    {
        /// <summary>
        /// The scalar of a hit outside every falloff entry's reach, or with no falloff profile.
        /// </summary>
        public static readonly Real kDefaultFalloffScalar = Real.One;
        private static readonly Name sVitalsLabel = new Name("Vitals");

        public const int kExpectedInventoryCount = 5;
        /// <summary>
        /// These scratchpads are static and shared by every instance. Their contents last only
        /// until the next call clears them.
        /// </summary>
        private static readonly Collection<Transaction<Sim>> sAffectedInventoriesScratchpad = new Collection<Transaction<Sim>>(nameof(VitalsProcessor) + "." + nameof(sAffectedInventoriesScratchpad));
        private static readonly Collection<VitalsAttributes> sVitalsScratchpad = new Collection<VitalsAttributes>(nameof(VitalsProcessor) + "." + nameof(sVitalsScratchpad));

        private readonly SortedCollection<Entity<Sim>, KillEntityPayload> mKillEntityRequests =
            new SortedCollection<Entity<Sim>, KillEntityPayload>(nameof(VitalsProcessor) + "." + nameof(mKillEntityRequests));

        private readonly SortedCollection<Entity<Sim>, KillEntityPayload> mKilledEntities =
            new SortedCollection<Entity<Sim>, KillEntityPayload>(nameof(VitalsProcessor) + "." + nameof(mKilledEntities));

        private IEventBroadcaster mEventBroadcaster;

        private GameAttributes mGameAttributes;

        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            if (mKillEntityRequests.IsEmpty)
                return;

            HandleKillRequests(consistencyRecord);
        }

        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.AddHandler<VitalTransactionCreatedEvent<Sim>>(OnVitalTransactionCreatedEvent);
            entityProcess.AddHandler<TriggerEntityKillRequestEvent>(TriggerEntityKillRequestEventHandler);

            mEventBroadcaster = entityProcess;
        }

        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mKillEntityRequests.Clear();

            entityProcess.RemoveHandler<TriggerEntityKillRequestEvent>(TriggerEntityKillRequestEventHandler);
            entityProcess.RemoveHandler<VitalTransactionCreatedEvent<Sim>>(OnVitalTransactionCreatedEvent);
            mEventBroadcaster = null;
        }

        private void HandleKillRequests(IConsistencyRecord consistencyRecord)
        {
            // The requests are copied and the queue cleared before handling, so a request added
            // during handling waits for the next process.
            var killRequests = mKillEntityRequests.GetRange(0, mKillEntityRequests.Count);
            mKillEntityRequests.Clear();

            mKilledEntities.Clear();
            foreach (var cur in killRequests)
            {
                var target = cur.Key;

                // A request is stale once the target is gone or already dead: killing it again
                // changes nothing.
                if (!target.IsValid || IsFlaggedForDeletion(target))
                    continue;

                FlagAsDead(target);
                mKilledEntities.Add(target, cur.Value);
            }

            if (mKilledEntities.IsEmpty)
                return;

            consistencyRecord?.AddElement(sVitalsLabel, mKilledEntities.Count);

            // One event reports every death of this tick; its handlers run the death actions and
            // pay the rewards while the dead are still there.
            mEventBroadcaster.Post(EntitiesKilledEvent.GetEvent(mKilledEntities));

            foreach (var killed in mKilledEntities)
            {
                mEventBroadcaster.Post(TriggerEntityDespawnEvent.GetEvent(killed.Key));
            }
            mKilledEntities.Clear();
        }

        /// <summary>
        /// Repeated calls do nothing once the entity is flagged for deletion: its lifetime stage is
        /// Shutdown. The stage change is posted, so the processors let go of the entity.
        /// </summary>
        private void FlagAsDead(Entity<Sim> entity)
        {
            if (IsFlaggedForDeletion(entity))
                return;

            var initialization = entity.GetComponent<EntityInitializationComponent<Sim>>();
            var previousStage = initialization != null ? initialization.CurrentLifetimeStage : EntityLifetimeStage.None;
            if (initialization != null)
            {
                initialization.CurrentLifetimeStage = EntityLifetimeStage.Shutdown;
            }

            mEventBroadcaster.Post(EntityLifetimeStageEvent<Sim>.GetEvent(entity, previousStage, EntityLifetimeStage.Shutdown));
        }

        /// <summary>
        /// An entity is flagged for deletion once it is dead: its lifetime stage is Shutdown.
        /// </summary>
        internal static bool IsFlaggedForDeletion(Entity<Sim> entity)
        {
            return entity.TryGetComponent(out EntityInitializationComponent<Sim> initialization)
                && initialization.CurrentLifetimeStage == EntityLifetimeStage.Shutdown;
        }

        private void AddKillRequest(Entity<Sim> entityToKill, Entity<Sim> killingEntity,
            Entity<Sim> killingEntityCommander)
        {
            // Only the entity to kill is queued; the first request for it names its killer.
            if (!entityToKill.IsValid || mKillEntityRequests.ContainsKey(entityToKill))
                return;

            mKillEntityRequests.Add(entityToKill, new KillEntityPayload(entityToKill, killingEntity, killingEntityCommander));
        }

        private void OnVitalTransactionCreatedEvent(VitalTransactionCreatedEvent<Sim> ev)
        {
            // Emptying a vital while another still holds some never requests a kill.
            if (!ev.IsCrossingDepletionThreshold || HasVitalsLeft(ev.VitalOwner, mGameAttributes))
                return;

            var killingEntity = ev.VitalTransaction.SourceEntity;
            var killingEntityCommander = ev.VitalTransaction.SourceCommander.IsValid
                ? ev.VitalTransaction.SourceCommander
                : CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(killingEntity);
            AddKillRequest(ev.VitalOwner, killingEntity, killingEntityCommander);
        }

        private void TriggerEntityKillRequestEventHandler(TriggerEntityKillRequestEvent ev)
        {
            // A request without an entity is ignored.
            if (ev.EntityToKill == Entity<Sim>.None)
                return;

            AddKillRequest(ev.EntityToKill, ev.KillingEntity, ev.KillingEntityCommander);
        }

        /// <summary>
        /// Whether any vital of the entity still holds more than its minimum.
        /// </summary>
        private static bool HasVitalsLeft(Entity<Sim> entity, GameAttributes gameAttributes)
        {
            Store<Sim> store;
            if (gameAttributes?.VitalAttributes == null || !entity.TryGet(out store))
                return false;

            foreach (Reference<VitalsAttributes> vitalReference in gameAttributes.VitalAttributes)
            {
                VitalsAttributes vital = vitalReference;
                var inventory = vital?.TrackingInventory != null ? store.InventoryManager.GetInventory(vital.TrackingInventory) : null;
                if (inventory != null && inventory.CurrentAmount > inventory.MinimumAmount)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the shared scratchpad, applies the change, then posts one event per resulting
        /// transaction. Nothing is posted when no transaction was produced.
        /// </summary>
        /// <remarks>
        /// Changes the vitals of principal by amount. Damage starts at the first vital the entity
        /// has; what a vital cannot absorb goes on to the next vital only when the vital allows
        /// bleed-over. Healing fills the vitals the same way up to their caps. Excluded vitals are
        /// skipped by damage. Without canKill a damage change leaves every vital above its minimum. An entity
        /// without a Store, a zero or negative amount and the None operator change nothing.
        /// </remarks>
        public static void ApplyVitalChangeToEntity(Entity<Sim> principal, Target<Sim> damageOrigin,
            Entity<Sim> damageSource, int modificationAmount, VitalsOperator vitalOperator, WeaponDamageModifierAttributes[] weaponDamageModifiers,
            VitalsExclusionAttributes vitalsExclusionAttributes, bool canKill, GameAttributes gameAttributes,
            IEventBroadcaster eventBroadcaster, bool isCommanderAbility)
        {
            // isCommanderAbility is handed on by the callers but no rule of this version reads it.
            Store<Sim> store;
            if (modificationAmount <= 0 ||
                vitalOperator == VitalsOperator.None ||
                gameAttributes.VitalAttributes == null ||
                !principal.TryGet(out store))
            {
                return;
            }

            sAffectedInventoriesScratchpad.Clear();
            ApplyDamageToEntityVitals(principal, damageSource, store, modificationAmount, vitalOperator, weaponDamageModifiers,
                vitalsExclusionAttributes,
                canKill,
                gameAttributes, sAffectedInventoriesScratchpad);

            PostVitalEvents(principal, store, sAffectedInventoriesScratchpad, damageOrigin, eventBroadcaster);
        }

        /// <summary>
        /// Each change posts a VitalTransactionCreatedEvent that records it; a damage change that
        /// leaves the vital at its minimum crosses the depletion threshold.
        /// </summary>
        private static void PostVitalEvents(Entity<Sim> vitalOwner, Store<Sim> store, Collection<Transaction<Sim>> appliedTransactions,
            Target<Sim> damageOrigin, IEventBroadcaster eventBroadcaster)
        {
            if (appliedTransactions.Count <= 0)
                return;

            // A handler may change vitals again, which reuses the shared scratchpad; the events
            // go out from a copy.
            var transactions = appliedTransactions.ToArray();
            appliedTransactions.Clear();
            foreach (var transaction in transactions)
            {
                var inventory = store.InventoryManager.GetInventory(transaction.InventoryID);
                bool depleted = transaction.Operator == TransactionOperator.Remove && inventory != null && inventory.CurrentAmount <= inventory.MinimumAmount;
                eventBroadcaster.Post(VitalTransactionCreatedEvent<Sim>.GetEvent(vitalOwner, transaction, damageOrigin, depleted));
            }
        }

        private static void ApplyDamageToEntityVitals(Entity<Sim> target, Entity<Sim> source, Store<Sim> store, int damageAmount, VitalsOperator vitalsOperator,
            WeaponDamageModifierAttributes[] weaponDamageModifiers, VitalsExclusionAttributes vitalsExclusionAttributes,
            bool canKill, GameAttributes gameAttributes, Collection<Transaction<Sim>> affectedInventories)
        {
            bool isDamage = vitalsOperator == VitalsOperator.Damage;
            Real remaining = damageAmount;

            sVitalsScratchpad.Clear();

            GetNonExcludedVitals(gameAttributes, vitalsExclusionAttributes, vitalsOperator, sVitalsScratchpad);

            if (sVitalsScratchpad.IsEmpty)
                return;

            foreach (var vitalsAttribute in sVitalsScratchpad)
            {
                InventoryAttributes inventoryID = vitalsAttribute.TrackingInventory;
                Inventory inventory = inventoryID != null ? store.InventoryManager.GetInventory(inventoryID) : null;
                if (inventory == null)
                    continue;

                Real change = isDamage && vitalsAttribute.UseDamageModifiers
                    ? ApplyDamageModifiers(remaining, weaponDamageModifiers, target.GetComponent<ArmorComponent>())
                    : remaining;
                // Vitals are applied in list order until the amount is no longer positive.
                if (change <= Real.Zero)
                    break;

                Real applied = ApplyDamageToVital(inventory, change, isDamage, canKill);
                if (applied > Real.Zero)
                {
                    affectedInventories.Add(new Transaction<Sim>(inventoryID,
                                                                 applied,
                                                                 isDamage ? TransactionOperator.Remove : TransactionOperator.Add,
                                                                 source,
                                                                 Entity<Sim>.Invalid));
                }

                // What this vital did not take, as a share of the hit before its modifiers;
                // multiplied before dividing, so an unmodified hit passes on exactly change - applied.
                remaining = applied >= change ? Real.Zero : remaining * (change - applied) / change;
                if (remaining <= Real.Zero || !vitalsAttribute.AllowBleedover)
                    break;
            }
        }

        /// <summary>
        /// The game's vitals in their order, less the excluded ones.
        /// Exclusions apply only to decrements, so healing reaches every vital.
        /// </summary>
        private static void GetNonExcludedVitals(GameAttributes gameAttributes, VitalsExclusionAttributes vitalsExclusionAttributes, VitalsOperator vitalsOperator,
            Collection<VitalsAttributes> vitalsCollectionScratchpad)
        {
            var vitals = gameAttributes.VitalAttributes;
            for (var i = 0; i < vitals.Length; ++i)
            {
                VitalsAttributes vitalsAttributes = vitals[i];
                if (vitalsAttributes == null)
                    continue;

                if (vitalsOperator == VitalsOperator.Damage)
                {
                    if (IsVitalExcluded(vitalsAttributes, vitalsExclusionAttributes))
                        continue;
                }

                vitalsCollectionScratchpad.Add(vitalsAttributes);
            }
        }

        /// <summary>
        /// A vital is excluded when any exclusion maps to it.
        /// </summary>
        private static bool IsVitalExcluded(VitalsAttributes vitalsAttributes, VitalsExclusionAttributes vitalsExclusionAttributes)
        {
            var result = false;

            var exclusions = vitalsExclusionAttributes?.ExcludedVitals;
            if (exclusions == null)
                return false;

            for (var i = 0; i < exclusions.Length; ++i)
            {
                var exclusionAttribute = exclusions[i];

                if ((VitalsAttributes)exclusionAttribute != vitalsAttributes)
                    continue;

                result = true;
                break;
            }

            return result;
        }

        /// <summary>
        /// Returns the amount the vital took: damage down to its minimum (one above it without
        /// canKill), healing up to its cap.
        /// </summary>
        private static Real ApplyDamageToVital(Inventory inventory, Real damageToApply, bool isDamage, bool canKill)
        {
            if (!isDamage)
                return inventory.AddAmount(damageToApply);

            Real absorbable = inventory.CurrentAmount - inventory.MinimumAmount;
            if (!canKill)
            {
                absorbable -= Real.One;
            }
            return absorbable > Real.Zero ? inventory.RemoveAmount(Real.Min(damageToApply, absorbable)) : Real.Zero;
        }

        /// <summary>
        /// Tells listeners that damageEntity engaged principal through its vitals.
        /// </summary>
        public static void PostVitalFirstEngagementEvent(Entity<Sim> principal, Target<Sim> accessory, Entity<Sim> damageEntity, IEventBroadcaster eventBroadcaster)
        {
            eventBroadcaster.Post(VitalFirstEngagementEvent.GetEvent(damageEntity, principal));
        }

        /// <summary>
        /// Null or empty modifiers return the amount unchanged, as does a target without armor.
        /// Each modifier made for the target's armor type changes the amount by its operator, in
        /// the order listed. Never below zero.
        /// </summary>
        private static Real ApplyDamageModifiers(Real amount, WeaponDamageModifierAttributes[] weaponDamageMods, ArmorComponent targetArmor)
        {
            ArmorTypeAttributes armorType = targetArmor?.Attributes != null ? (ArmorTypeAttributes)targetArmor.Attributes.ArmorType : null;
            if (weaponDamageMods == null || weaponDamageMods.Length <= 0 || armorType == null)
                return amount;

            for (var i = 0; i < weaponDamageMods.Length; ++i)
            {
                var attributes = weaponDamageMods[i];
                if (attributes == null || (ArmorTypeAttributes)attributes.ArmorType != armorType)
                    continue;

                switch (attributes.DamageOperator)
                {
                    case DamageModifierOperator.Add:
                        amount += attributes.DamageModifier;
                        break;
                    case DamageModifierOperator.Remove:
                        amount -= attributes.DamageModifier;
                        break;
                    case DamageModifierOperator.Multiply:
                        amount *= attributes.DamageModifier;
                        break;
                }
            }

            return amount > Real.Zero ? amount : Real.Zero;
        }

        void IUse<GameAttributes>.Bind(GameAttributes service)
        {
            mGameAttributes = service;
        }

        void IUse<GameAttributes>.Unbind(GameAttributes service)
        {
            mGameAttributes = null;
        }
    }
}
