using System;
using System.Collections.Generic;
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
    public sealed class VitalsProcessor : SimProcessorBase, IUse<GameAttributes>
    {
        public static readonly Real kDefaultFalloffScalar = Real.One;
        /// <summary>
        /// Used three ways: as the threshold below which a damage modifier is ignored, as the
        /// reduction for a damage type the armor resists, and as the tolerance in
        /// ApplyDamageToInventory's result.
        /// </summary>
        private static readonly Real kMinimumDamage = new Real(0, 0x20);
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

        private IEventBroadcaster mEventBroadcaster;

        private GameAttributes mGameAttributes;

        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            if (mKillEntityRequests.IsEmpty)
                return;

            HandleKillRequests();
        }

        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            Session.EventSystem.RegisterEvent<InventoryEmptiedEvent>(Sim.SimulationStage, OnInventoryEmptiedEvent);
            Session.EventSystem.RegisterEvent<TriggerEntityKillRequestEvent>(Sim.SimulationStage, TriggerEntityKillRequestEventHandler);

            mEventBroadcaster = Session.EventSystem.CreateBroadcaster(Sim.PlayerEntityGroup);
        }

        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            Clear();

            Session.EventSystem.UnregisterEvent<TriggerEntityKillRequestEvent>(TriggerEntityKillRequestEventHandler);
            Session.EventSystem.UnregisterEvent<InventoryEmptiedEvent>(OnInventoryEmptiedEvent);
        }

        private void HandleKillRequests()
        {
            // The requests are copied and the queue cleared before handling, so a request added
            // during handling waits for the next process.
            var killRequests = mKillEntityRequests.GetRange(0, mKillEntityRequests.Count);
            mKillEntityRequests.Clear();

            foreach (var cur in killRequests)
            {
                var target = cur.Key;

                // A request is stale once the target's world has moved past the world recorded in
                // the request.
                if (target.World > cur.Value.target.World)
                    continue;

                // Placeable targets are killed only when the request's vitals attributes allow it.
                if (target.IsPlaceable() && !cur.Value.killRequestData.VitalsAttributes.KillPlaceables)
                    continue;

                var killingEffect = mEntityAssemblerFactory.CreateSimulationEntity(cur.Value.killRequestData.AssemblyBlueprint);
                // The killing effect starts on the next world.
                killingEffect.World = World + 1;

                // A target behind the current world is moved ahead by a random offset.
                if (target.World < World)
                    target.World = World + (Random.Range(1,2) + 1);

                // For a self-kill the effect is placed on the target. Otherwise the effect and the
                // target are linked to each other.
                if (target.Equals(cur.Value.killingEntity))
                    killingEffect.Transform = cur.Value.target.Transform;
                else
                {
                    killingEffect.SetTarget(cur.Value.target);
                    target.SetTarget(new Target<Sim>(cur.Value.killingEntity));

                    killingEffect.LatestWorldUpdate = target.World;
                }

                var hitEffectData = mGameAttributes.GetVitalsHitEffects(target.GetAssetID());

                const int kPercentageCollision = 100;
                var entitiesDestroyedByObstacles = new Collection<Entity<Sim>>();
                var testTarget = new Target<Sim>(target, false, entitiesDestroyedByObstacles);
                var sourceTransform = cur.Value.killingEntity.Transform;
                var sourceTransformMatrix = sourceTransform?.Matrix ?? Matrix3x2.Identity;
                var hitEffectOffset = killingEffect.GetFirstComponent<AssemblyAttributesComponent>()?.AssemblyAttributes.HitEffectOffset;
                if (hitEffectOffset != null)
                {
                    sourceTransformMatrix = Matrix3x2.GetTranslatedMatrix(sourceTransformMatrix, hitEffectOffset.Value);
                }

                var startingMatrix = killingEffect.Transform?.Matrix ?? Matrix3x2.Identity;
                var targetMetrix = target.Transform?.Matrix ?? Matrix3x2.Identity;

                var startLocation = targetMetrix.Origin;
                // On a hit, the effect is moved forward by the distance from the target's origin
                // to the closest collision point. On a miss, it is rotated to the source
                // orientation, or by 0 when the source has no transform.
                var hitResult = Collisions.TestTarget(sourceTransformMatrix, targetMetrix, 0, 0, int.MaxValue,
                    testTarget, kPercentageCollision, out var closestCollisionPoint);
                if (hitResult == hit_result_t.kResult_Hit)
                {
                    var distance = Matrix3x2.GetDistanceObTo(ref closestCollisionPoint, ref startLocation);

                    startingMatrix = Matrix3x2.GetTranslatedMatrix(startingMatrix, new Vector2(distance, 0));
                }
                else
                {
                    startingMatrix = Matrix3x2.GetRotatedMatrix(startingMatrix, sourceTransform?.Orientation ?? 0);
                }

                killingEffect.Transform = new Transform(startingMatrix.Origin, startingMatrix.Rotation);

                // A killer with no effects skips initialization and also the obstacle damage
                // below.
                if (cur.Value.killingEntity.Effects == null)
                    continue;

                foreach (var effect in cur.Value.killingEntity.Effects)
                {
                    killingEffect.AddComponent(mEffectComponentPool.Request(effect));
                }

                killingEffect.Initialize(World, new EffectCreationPayload(null, cur.Value.killingEntity, false));
                killingEffect.Elapsed = TimeSpan.Zero;

                if (hitEffectData != null)
                    killingEffect.MarkForDeletion += hitEffectData.MaxParticles;

                // The target is removed from the obstacle list so that only bystanders take
                // damage. Decorations are skipped, and the hit uses the largest int as a
                // non-lethal decrement.
                entitiesDestroyedByObstacles.Remove(target);
                if (entitiesDestroyedByObstacles.Count <= 0)
                    continue;

                for (var index = entitiesDestroyedByObstacles.Count - 1; index >= 0; index--)
                {
                    var entity = entitiesDestroyedByObstacles[index];
                    if (entity.HasComponent<DecorationComponent>())
                        continue;

                    ApplyVitalChangeToEntity(entity, new Target<Sim>(entity),
                        cur.Value.killingEntity, int.MaxValue, VitalsOperator.kDecrement, null,
                        cur.Value.killRequestData.ExclusionAttributes, false, mGameAttributes,
                        mEventBroadcaster);
                }
            }
        }

        /// <summary>
        /// Repeated calls do nothing once the entity is flagged for deletion. Placeables post their
        /// obstacle removed and destroyed events before losing the placeable flag.
        /// </summary>
        private void FlagAsDead(Entity<Sim> entity)
        {
            if (entity.IsFlaggedForDeletion)
                return;

            if (entity.IsPlaceable())
            {
                var broadcaster = Session.EventSystem.CreateBroadcaster(Sim.AllEntityGroup);

                broadcaster.GetEvent<ObstacleRemovedEvent>().Post(ev =>
                {
                    ev.entity = entity;
                    ev.attributes = ObstacleAttributes.Get(entity);
                });

                broadcaster.GetEvent<ObstacleDestroyedEvent>().Post(ev =>
                {
                    ev.entity = entity;
                });
            }

            entity.IsPlaceable(false);

            if (entity.IsExpandableBy(Expandable<Sim>.kSightExpandableTypeRequest))
                entity.RemoveExpandableType(Expandable<Sim>.kSightExpandableTypeRequest);

            entity.MarkForDeletion = 1;
        }

        private void AddKillRequest(Entity<Sim> entityToKill, Entity<Sim> killingEntity,
            Entity<Sim> killingEntityCommander)
        {
            // An orbital strike starts its commander's cooldown when that commander has one. Only
            // the entity to kill is queued.
            if (VitalsUtils.HasCooldown(killingEntityCommander) && killingEntity.GetAssetID() == CommanderAssetId.kOrbitalStrike)
                VitalsUtils.TriggerCommanderCooldown(killingEntityCommander);

            mKillEntityRequests.Add(entityToKill);
        }

        private void OnInventoryEmptiedEvent(InventoryEmptiedEvent ev)
        {
            // Emptying a non-critical inventory never requests a kill.
            if (!ev.IsCritical)
                return;

            AddKillRequest(ev.EntityID, ev.AdditionalEntityID, ev.AssemblyOwnerEntityID);
        }

        private void TriggerEntityKillRequestEventHandler(TriggerEntityKillRequestEvent ev)
        {
            var killRequests = ev.KillRequests;

            // A null or empty list is ignored, and null entries are skipped.
            if (killRequests == null || killRequests.Count <= 0)
                return;

            var killRequestsCount = killRequests.Count;

            for (var index = 0; index < killRequestsCount; index++)
            {
                var killRequest = killRequests[index];
                if (killRequest == null)
                    continue;

                AddKillRequest(killRequest.EntityID, killRequest.AdditionalEntityID, killRequest.AssemblyOwnerEntityID);
            }
        }

        /// <summary>
        /// Clears the shared scratchpad, applies the change, then posts one event per resulting
        /// transaction. Nothing is posted when no transaction was produced.
        /// </summary>
        public static void ApplyVitalChangeToEntity(Entity<Sim> principal, Target<Sim> damageOrigin,
            Entity<Sim> damageSource, int modificationAmount, VitalsOperator vitalOperator, WeaponDamageModifierAttributes[] weaponDamageModifiers,
            VitalsExclusionAttributes vitalsExclusionAttributes, bool canKill, GameAttributes gameAttributes,
            IEventBroadcaster eventBroadcaster)
        {
            sAffectedInventoriesScratchpad.Clear();
            ApplyDamageToEntityVitals(principal, damageSource, null, modificationAmount, vitalOperator, weaponDamageModifiers,
                vitalsExclusionAttributes,
                canKill,
                gameAttributes, sAffectedInventoriesScratchpad);

            PostVitalEvents(principal, sAffectedInventoriesScratchpad, damageOrigin, eventBroadcaster);
        }

        private static void PostVitalEvents(Entity<Sim> vitalOwner, Collection<Transaction<Sim>> appliedTransactions,
            Target<Sim> damageOrigin, IEventBroadcaster eventBroadcaster)
        {
            if (appliedTransactions.Count <= 0)
                return;

            foreach (var transaction in appliedTransactions)
            {
                // A positive delta is reported as damage; anything else is reported as a vital
                // points change.
                if (transaction.DeltaQuantity > 0)
                {
                    eventBroadcaster.GetEvent<DamageAppliedEvent>().Post(ev =>
                    {
                        ev.entity = transaction.Owner;
                        ev.hashed_activity_id = transaction.ActivityID.HashValue;
                        // Applied damage is capped at the requested delta. For a delta of 30 with
                        // an actual change of 20, 20 is applied and 10 remains.
                        ev.appliedDamage = Math.Min(transaction.ActualDelta, transaction.DeltaQuantity);
                        ev.remainingDamage = transaction.DeltaQuantity - ev.appliedDamage;
                        ev.originEntity = damageOrigin.Entity;
                    });

                    // For each positive transaction, the first positive transaction with no actual
                    // change is reported again, with 0 applied and its whole delta remaining.
                    var cachedHealthItem = appliedTransactions.Find(transaction1 =>
                        transaction1.DeltaQuantity > 0 && transaction1.ActualDelta == 0);
                    if (cachedHealthItem != null)
                    {
                        eventBroadcaster.GetEvent<DamageAppliedEvent>().Post(ev =>
                        {
                            ev.entity = cachedHealthItem.Owner;
                            ev.hashed_activity_id = cachedHealthItem.ActivityID.HashValue;
                            ev.appliedDamage = Math.Min(cachedHealthItem.ActualDelta, cachedHealthItem.DeltaQuantity);
                            ev.remainingDamage = cachedHealthItem.DeltaQuantity - ev.appliedDamage;
                            ev.originEntity = damageOrigin.Entity;
                        });
                    }
                }
                else
                {
                    eventBroadcaster.GetEvent<VitalPointsModifiedEvent>().Post(ev =>
                    {
                        ev.entity = transaction.Owner;
                        ev.hashed_activity_id = transaction.ActivityID.HashValue;
                        ev.appliedDamage = transaction.ActualDelta;
                        ev.originEntity = damageOrigin.Entity;
                    });
                }
            }
        }

        private static void ApplyDamageToEntityVitals(Entity<Sim> target, Entity<Sim> source, Store<Sim> store, int damageAmount, VitalsOperator vitalsOperator,
            WeaponDamageModifierAttributes[] weaponDamageModifiers, VitalsExclusionAttributes vitalsExclusionAttributes,
            bool canKill, GameAttributes gameAttributes, Collection<Transaction<Sim>> affectedInventories)
        {
            store = target.InitializeIfNeeded(store);

            var mulContext = damageAmount.ToQ64x64();
            const int kMinimumHealth = 0;
            // An amount that is roughly zero changes nothing and produces no transactions.
            if (MathUtils.RoughlyEqual(mulContext, Real.Zero))
                return;

            sVitalsScratchpad.Clear();

            GetNonExcludedVitals(gameAttributes, vitalsExclusionAttributes, vitalsOperator, sVitalsScratchpad);

            if (sVitalsScratchpad.IsEmpty)
                return;

            // Caps the amount below the healthiest vital. With an amount of 50 and a vital holding
            // 30, the amount becomes 29. Vitals at or below zero are skipped, as is any vital once
            // the amount drops below the last quantity seen.
            Real minimumChangeRate = 0;
            foreach (var vitalsAttribute in sVitalsScratchpad)
            {
                var inventory = target.GetInventory(vitalsAttribute.AffectedInventory.InventoryID,
                    $"expecting {nameof(VitalsProcessor)}::{nameof(GetNonExcludedVitals)}(GameAttributes, VitalsExclusionAttributes, VitalsOperator, Collection) to have filtered this.");

                if (inventory.Quantity <= kMinimumHealth || mulContext < minimumChangeRate)
                    continue;

                minimumChangeRate = inventory.Quantity;

                var abs = inventory.Quantity.Abs();

                mulContext = abs < mulContext ? abs - Real.One : mulContext;
            }

            Inventory mostCriticalVital = null;
            Real amountDamaged = 0;
            foreach (var vitalsAttribute in sVitalsScratchpad)
            {
                // Vitals are applied in list order until the capped amount is no longer positive.
                if (mulContext <= Real.Zero)
                    break;

                amountDamaged += ApplyDamageToVital(target, source, store, mulContext, vitalsAttribute, vitalsOperator, weaponDamageModifiers, gameAttributes, canKill,
                    mostCriticalVital, affectedInventories);

                var vitalsAttributeAffectedInventory = vitalsAttribute.AffectedInventory;

                var inventory = target.GetInventory(vitalsAttributeAffectedInventory.InventoryID,
                    $"expecting {nameof(VitalsProcessor)}::{nameof(GetNonExcludedVitals)}(GameAttributes, VitalsExclusionAttributes, VitalsOperator, Collection) to have filtered this.");
                if (inventory == null)
                    continue;

                var vitalAttributeMinimum = vitalsAttributeAffectedInventory.Minimum.ToQ64x64();
                // The most critical vital seen so far is handed to the next vital. When healing,
                // it is the first vital or one below its minimum; when damaging, it is any vital
                // above its minimum.
                if (vitalsOperator == VitalsOperator.kIncrement)
                {
                    if (inventory.Quantity >= vitalAttributeMinimum && mostCriticalVital != null)
                        continue;
                }
                else if (inventory.Quantity <= vitalAttributeMinimum)
                    continue;

                mostCriticalVital = inventory;
            }

            // A decrement that damaged nothing still adds a zero-delta transaction, and invoking
            // it flags the target dead.
            if (vitalsOperator == VitalsOperator.kDecrement && amountDamaged <= Real.Zero)
            {
                var transaction = mVitalDamageTransactionPool.Request(new TransactionData(target, source, target, new ActivityID(ActivityID.None),
                    new Action<Inventory>(_ => target.FlagAsDead()), 0, 0));
                affectedInventories.Add(transaction);
            }
        }

        /// <summary>
        /// Exclusions apply only to decrements, so healing reaches every vital.
        /// </summary>
        private static void GetNonExcludedVitals(GameAttributes gameAttributes, VitalsExclusionAttributes vitalsExclusionAttributes, VitalsOperator vitalsOperator,
            Collection<VitalsAttributes> vitalsCollectionScratchpad)
        {
            var vitals = gameAttributes.GetVitals();
            for (var i = 0; i < vitals.Count; ++i)
            {
                var vital = vitals[i];
                var vitalsAttributes = vital.Attributes;

                if (vitalsOperator == VitalsOperator.kDecrement)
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

            var exclusions = vitalsExclusionAttributes.Exclusions;
            for (var i = 0; i < exclusions.Count; ++i)
            {
                var exclusionAttribute = exclusions[i];

                if (!exclusionAttribute.V.MappedVitalAttribute.Equals(vitalsAttributes))
                    continue;

                result = true;
                break;
            }

            return result;
        }

        /// <summary>
        /// Returns the fraction of damageToApply that was taken up: 1 with no remainder, 0 when the
        /// vital is skipped. A remainder of 2 on 8 gives 1 - 0.25 = 0.75.
        /// </summary>
        private static Real ApplyDamageToVital(Entity<Sim> target, Entity<Sim> source, Store<Sim> store, Real damageToApply, VitalsAttributes vitalsAttributes,
            VitalsOperator vitalsOperator, WeaponDamageModifierAttributes[] weaponDamageModifiers, GameAttributes gameAttributes, bool canKill, Inventory mostCriticalVital, Collection<Transaction<Sim>> affectedInventories)
        {
            store = target.InitializeIfNeeded(store);

            var inventory = target.GetInventory(vitalsAttributes.AffectedInventory.InventoryID, $"expecting {nameof(VitalsProcessor)}::{nameof(GetNonExcludedVitals)}(GameAttributes, VitalsExclusionAttributes, VitalsOperator, Collection) to have filtered this.");

            var vitalMinimum = vitalsAttributes.AffectedInventory.Minimum.ToQ64x64();
            if (vitalsOperator == VitalsOperator.kIncrement)
            {
                if (inventory.Quantity >= vitalMinimum && mostCriticalVital != null)
                    return Real.Zero;
            }
            else if (inventory.Quantity <= vitalMinimum)
                return Real.Zero;

            var damageRemainder = Real.Zero;
            var damageOverflow = Real.Zero;
            var damage = damageToApply;
            var controlArmor = ControlArmorComponent.Get(target);
            // Damage to the control inventory goes wholly to the bubble shield when redirection is
            // on. The cast to int truncates it.
            if (vitalsAttributes.AffectedInventory.InventoryID == VitalsAssetId.kControlInventory &&
                (controlArmor?.RedirectControlDamageToShields ?? false))
            {
                var shield = target.GetFirstComponent<BubbleShieldComponent>();
                shield?.TakeDamage((int)damage, false, Real.Zero);
            }
            else
            {
                var uncappedRemainder = inventory.Quantity - vitalMinimum;
                var armorComponent = target.GetFirstComponent<ArmorComponent>();
                var clampOverflowToZero = ControlArmorComponent.Get(target)?.ClampOverflowToZero ?? false;
                // After the modifiers, the amount applied to an inventory is the square of the
                // damage.
                damage = ApplyDamageModifiers(damage, weaponDamageModifiers, armorComponent);
                if (vitalsOperator == VitalsOperator.kIncrement)
                {
                    // Healing a vital that is already full moves to the most critical vital and
                    // uses its headroom.
                    if (VitalsUtils.IsInventoryAtMaximum(target, inventory))
                    {
                        inventory = mostCriticalVital;
                        uncappedRemainder = mostCriticalVital.Maximum - mostCriticalVital.Quantity;
                    }

                    // The squared heal is rounded to one decimal place, away from zero: 2.25
                    // squared is 5.0625, which becomes 5.1.
                    var roundAmount = MathUtils.RoundOneDecimalPlace(damage * damage, MidpointRounding.AwayFromZero);
                    ++store.OperationsThisProcess;
                    inventory.Quantity += roundAmount;

                    // The remainder is the squared heal beyond the headroom. A heal of 4 gives 16,
                    // and with a headroom of 10 the remainder is 6.
                    damageRemainder = Math.Max(0, (damage * damage) - uncappedRemainder);
                }
                else
                {
                    if (clampOverflowToZero)
                    {
                        // With clamping on, damage is capped at the current quantity before it is
                        // squared.
                        damage = damage > inventory.Quantity ? inventory.Quantity : damage;
                        ++store.OperationsThisProcess;
                        damageOverflow = inventory.Subtract(damage * damage, false);
                    }
                    else if (!ApplyDamageToInventory(ref damage, vitalsAttributes, target, source, store,
                                vitalsOperator, weaponDamageModifiers, canKill, out var actuveTransaction))
                    {
                        return Real.Zero;
                    }
                    else
                    {
                        damageOverflow = Math.Max(0, actuveTransaction.RequestedDelta);
                    }
                }

                // The overflow goes to the shield only while the shield still holds some quantity,
                // and the overflow is then zeroed.
                if (vitalsAttributes.AffectedInventory.InventoryID == VitalsAssetId.kControlInventory &&
                    ControlArmorComponent.Get(target)?.RedirectControlDamageToShields == true && vitalsOperator == VitalsOperator.kDecrement)
                {
                    var shield = target.GetFirstComponent<BubbleShieldComponent>();
                    if (shield != null && shield.Shield != null && shield.Shield.Quantity > Real.Zero)
                    {
                        shield.TakeDamage((int)damageOverflow.ToInt(), false, Real.Zero);
                        damageOverflow = Real.Zero;
                    }
                }

                // Only damage touches the repair timer.
                if (vitalsOperator == VitalsOperator.kDecrement)
                    target.RepairTimerAttachment(inventory);

                // Cloud vitals, and vitals that ignore overflow, count only what exceeded the
                // headroom. Dash never adds a remainder on this path.
                var isCloudVital = vitalsAttributes.AffectedInventory.InventoryID == VitalsAssetId.kCloud;
                var ignoreOverflow = isCloudVital || vitalsAttributes.IgnoreOverflow;
                if (!ignoreOverflow && vitalsAttributes.AffectedInventory.InventoryID != VitalsAssetId.kDashInventory &&
                    vitalsAttributes.AffectedInventory.InventoryID !=
                    VitalsAssetId.kControlInventory)
                    damageRemainder = damageOverflow;
                else if (vitalsAttributes.AffectedInventory.InventoryID != VitalsAssetId.kDashInventory && (isCloudVital || vitalsOperator == VitalsOperator.kDecrement))
                    damageRemainder += Math.Max(Real.Zero, (damageToApply * damageToApply) - ((vitalMinimum + uncappedRemainder) - inventory.Minimum));
            }

            if (damageRemainder <= Real.Zero)
                return Real.One;

            return Real.One - damageRemainder.Divide(damageToApply, false);
        }

        /// <summary>
        /// Returns false with no transaction when a decrement finds the vital at or below its
        /// minimum, or an increment finds it at or above.
        /// </summary>
        private static bool ApplyDamageToInventory(ref Real damageToApply, VitalsAttributes vital, Entity<Sim> target,
            Entity<Sim> source, Store<Sim> store, VitalsOperator damageOperator, WeaponDamageModifierAttributes[] weaponDamageModifiers,
            bool canEmpty, out Transaction<Sim> appliedTransaction)
        {
            store = target.InitializeIfNeeded(store);

            var inventory = target.GetInventory(vital.AffectedInventory.InventoryID, $"expecting {nameof(VitalsProcessor)}::{nameof(GetNonExcludedVitals)}(GameAttributes, VitalsExclusionAttributes, VitalsOperator, Collection) to have filtered this.");

            var vitalMinimum = vital.AffectedInventory.Minimum.ToQ64x64();
            if (damageOperator == VitalsOperator.kIncrement)
            {
                if (inventory.Quantity >= vitalMinimum)
                {
                    appliedTransaction = null;
                    return false;
                }
            }
            else if (inventory.Quantity <= vitalMinimum)
            {
                appliedTransaction = null;
                return false;
            }

            var armorComponent = target.GetFirstComponent<ArmorComponent>();
            var controlArmorComponent = ControlArmorComponent.Get(target);
            var clampOverflowToZero = controlArmorComponent?.ClampOverflowToZero ?? false;

            var damage = ApplyDamageModifiers(damageToApply, weaponDamageModifiers, armorComponent);
            var actualDamage = damage * damage;
            double deltaQuantity = actualDamage;
            double actualDelta = 0;
            var mostRecentTransaction = CommandTransaction<Sim>.Get(target).MostRecentCommand;

            switch (damageOperator)
            {
                case VitalsOperator.kDecrement:
                {
                    // For a lethal hit, invulnerability or a critical-health override zeroes the
                    // delta and prevents emptying, unless the vital ignores invulnerability on
                    // empty.
                    if (inventory.Quantity - actualDamage <= 0)
                    {
                        actualDamage = inventory.Quantity;

                        if (!vital.IgnoreInvulnerabilityOnEmpty)
                        {
                            if (target.IsInvulnerable())
                            {
                                deltaQuantity = 0;
                                actualDelta = 0;
                                canEmpty = false;
                            }
                            else if (target.HasEffectWithOverrideKey(EffectAttributes.VitalOverrides.kCriticalHealth))
                            {
                                deltaQuantity = 0;
                                actualDelta = 0;
                                canEmpty = false;
                            }
                        }
                    }

                    // When the vital unregisters on pending empty, emptying flags the target dead.
                    // Otherwise it posts InventoryEmptiedEvent if emptying is allowed, and also
                    // flags unarmored buildings dead.
                    appliedTransaction = mVitalDamageTransactionPool.Request(new TransactionData(target, source, target, mostRecentTransaction, vital.UnregisterOnPendingEmpty
                        ? (Action<Inventory>)(inv =>
                        {
                            target.FlagAsDead();
                        })
                        : inv =>
                        {
                            if (!canEmpty)
                                return;
                            var inventoryEmptiedEvent = Session.EventSystem.CreateBroadcaster(Sim.PlayerEntityGroup).GetEvent<InventoryEmptiedEvent>();
                            inventoryEmptiedEvent.ActivityID = mostRecentTransaction;
                            inventoryEmptiedEvent.SourceEntityID = source;
                            inventoryEmptiedEvent.ToDestroyEntityID = target;

                            Session.EventSystem.OnEvent(inventoryEmptiedEvent);

                            if (target.IsBuilding() && !target.HasComponent<ArmorComponent>())
                            {
                                target.FlagAsDead();
                            }
                        },
                        !vital.UnregisterOnPendingEmpty ? 0 : actualDamage - inventory.Quantity,
                        !vital.UnregisterOnPendingEmpty ? 0 : inventory.Quantity));
                    break;
                }
                case VitalsOperator.kIncrement:
                {
                    appliedTransaction = mVitalDamageTransactionPool.Request(new TransactionData(target, source, target, mostRecentTransaction,
                        inv =>
                        {
                            var emptyInventoryInflictCooldown = target.GetGameAttributes().EmptyInventoryInflictCooldown;
                            if (emptyInventoryInflictCooldown <= 0)
                                return;

                            var targetLastInflictTime = target.GetLastInflictTime(out var lastInflictSource)
                                                        + emptyInventoryInflictCooldown;
                            // The cooldown applies only while an allied source other than the
                            // target is still inside its inflict window.
                            if (lastInflictSource == null || lastInflictSource == target || !lastInflictSource.IsAllied(target)
                                               || targetLastInflictTime <= inv.Owner.Elapsed)
                                return;

                            var now = World + (targetLastInflictTime - inv.Owner.Elapsed)
                                            .ToIntCeil(World.kIterationsPerSecond
                                                / TimeSpan.TicksPerSecond);

                            // The inflict timer only moves forward, and the entity's world is
                            // raised to at least that world.
                            if (now <= target.InflictCooldownTimer)
                                return;

                            target.InflictCooldownTimer = now;
                            target.World = Math.Max(target.World, now);
                        }),
                        actualDamage,
                        0);

                    break;
                }
                default:
                    appliedTransaction = null;
                    return false;
            }

            var result = inventory.Subtract(deltaQuantity, false);

            if (inventory.Quantity - actualDamage <= 0)
            {
                if (vital.IgnoreInvulnerabilityOnEmpty)
                {
                    if (appliedTransaction.DeltaQuantity > 0)
                        appliedTransaction.DeltaQuantity = result;
                    appliedTransaction.InvulnerabilityWasIgnored = result < deltaQuantity;
                }
            }

            if (appliedTransaction.DeltaQuantity > 0)
            {
                appliedTransaction.DeltaQuantity = result;
                appliedTransaction.ActualDelta = appliedTransaction.ActualDelta == 0 ? result : appliedTransaction.ActualDelta;
            }

            ++store.OperationsThisProcess;
            // True when the vital unregisters on pending empty, or when the amount removed came
            // within kMinimumDamage of the damage requested.
            return vital.UnregisterOnPendingEmpty || actualDamage - result < kMinimumDamage;
        }

        /// <summary>
        /// Null or empty modifiers return the amount unchanged. Modifiers below kMinimumDamage are
        /// ignored. A damage type the armor resists lowers the amount by kMinimumDamage, and other
        /// modifiers add their value.
        /// </summary>
        private static Real ApplyDamageModifiers(Real amount, WeaponDamageModifierAttributes[] weaponDamageMods, ArmorComponent targetArmor)
        {
            if (weaponDamageMods == null || weaponDamageMods.Length <= 0)
                return amount;

            Real buildingPenalty = 1;
            for (var i = 0; i < weaponDamageMods.Length; ++i)
            {
                var attributes = weaponDamageMods[i];
                var value = attributes.Value;

                if (value < kMinimumDamage)
                    continue;

                var damageType = value.ToDouble();

                if (targetArmor != null && targetArmor.Effects.HasFlag(attributes.DamageType))
                {
                    amount -= kMinimumDamage;
                }
                else
                {
                    if (attributes.IsBuildingPenalty)
                    {
                        if (targetArmor != null)
                        {
                            var armor = targetArmor.Armor.Quantity;
                            // The building penalty lowers the final multiplier by value squared
                            // over armor, only for armored targets with positive armor. A value of
                            // 2 against armor 8 gives a multiplier of 0.5.
                            if (armor > 0)
                                buildingPenalty -= damageType * (damageType / armor);
                            continue;
                        }

                        continue;
                    }

                    amount += damageType;
                }
            }

            return amount * buildingPenalty;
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
