/*
 * Static helpers for weapon entities. They compute damage per second from a weapon blueprint,
 * create weapon entities and equip or unequip them on a holder's WeaponEntityArray, map weapon
 * state types to trigger event IDs, and run a weapon's event triggers as queued actions. They also
 * change targets and the primary or leading weapon, and look up positions, ranges and holders.
 * Most changes are written to components first and then announced through an IEventBroadcaster,
 * and several helpers skip the post when the broadcaster is null. EquipWeapon writes to the weapon
 * entity's Weapon component without a null check, so that component must already be there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Name = Carbon.Core.Name;

namespace Carbon.Simulation
{
    /// <summary>
    /// Weapons of this version: a weapon is an entity of its own, made from a weapon blueprint
    /// (WeaponAttributes) and held in its holder's WeaponEntityArray; its Weapon component runs the
    /// weapon states and names its holder and target.
    /// </summary>
    public static class WeaponHelper
    {
        /// <summary>
        /// Maps each weapon state type to the trigger event raised on leaving it; the uninitialized
        /// state maps to None, which TriggerEventResponse ignores.
        /// </summary>
        private static readonly Dictionary<Type, WeaponTriggerEventID> sFromWeaponStateMap;
        /// <summary>
        /// The same state types, mapped to the event raised on entering each.
        /// </summary>
        private static readonly Dictionary<Type, WeaponTriggerEventID> sToWeaponStateMap;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static WeaponHelper()
        {
            // Both maps list the same six state types; a type not listed fails the assert in the
            // lookups below.
            sFromWeaponStateMap = new Dictionary<Type, WeaponTriggerEventID>
                                  {
                                      { typeof(CooldownWeaponState), WeaponTriggerEventID.OnCooldownEnd },
                                      { typeof(EjectRoundWeaponState), WeaponTriggerEventID.OnEjectRoundEnd },
                                      { typeof(UninitializedWeaponState), WeaponTriggerEventID.None },
                                      { typeof(IdleWeaponState), WeaponTriggerEventID.OnIdleEnd },
                                      { typeof(ReloadWeaponState), WeaponTriggerEventID.OnReloadEnd },
                                      { typeof(WindupWeaponState), WeaponTriggerEventID.OnWindupEnd }
                                  };

            sToWeaponStateMap = new Dictionary<Type, WeaponTriggerEventID>
                                {
                                    { typeof(CooldownWeaponState), WeaponTriggerEventID.OnCooldownBegin },
                                    { typeof(EjectRoundWeaponState), WeaponTriggerEventID.OnEjectRoundBegin },
                                    { typeof(UninitializedWeaponState), WeaponTriggerEventID.None },
                                    { typeof(IdleWeaponState), WeaponTriggerEventID.OnIdleBegin },
                                    { typeof(ReloadWeaponState), WeaponTriggerEventID.OnReloadBegin },
                                    { typeof(WindupWeaponState), WeaponTriggerEventID.OnWindupBegin }
                                };
        }

        #region DPS Calculation

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Real CalculateDamagePerSecond(WeaponAttributes weaponAttributes)
        {
            // The timings are the effective ones, scaled by the weapon's attack rate.
            return CalculateDamagePerSecond(
                weaponAttributes.Amount,
                weaponAttributes.Frequency,
                weaponAttributes.ShotsPerBurst,
                weaponAttributes.EffectiveBurstTime,
                weaponAttributes.EffectiveCooldownTime,
                weaponAttributes.EffectiveWindupTime,
                weaponAttributes.EffectiveReloadTime);
        }

        /// <summary>
        /// Example: damagePerHit 10, frequency 1, shotsPerBurst 3, burstTime 0.6, cooldown 1,
        /// windup 0.2, reload 0.3. timePerHit is 0.2, burstCycle is 1 + 0.2 + 0.1 + 0.6 = 1.9 and
        /// frequencyCycle is 0.2, so the divisor is 1.9 and the result is 10 / 1.9 * 3, about 15.8.
        /// With frequency 20 the frequency cycle of 4 is longer and wins, giving 10 / 4 * 3 = 7.5.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Real CalculateDamagePerSecond(Real damagePerHit, int frequency, int shotsPerBurst,
            Real burstTime, Real cooldownTime, Real windupTime, Real reloadTime)
        {
            // These checks exist only in DEBUG builds; elsewhere, out-of-range inputs reach the
            // arithmetic unchecked.
            Debug.Assert(frequency >= 1);
            Debug.Assert(shotsPerBurst >= 1);
            Debug.Assert(burstTime >= 0);
            Debug.Assert(cooldownTime >= 0);
            Debug.Assert(windupTime >= 0);
            Debug.Assert(reloadTime >= 0);
            var timePerHit = burstTime / shotsPerBurst;
            // One full burst: reload is charged per shot, divided by the shot count, while
            // cooldown, windup and burst time are charged whole.
            var burstCycle = cooldownTime
                             + windupTime
                             + (reloadTime / shotsPerBurst)
                             + burstTime;
            var frequencyCycle = timePerHit * frequency;
            // The longer of the two cycles sets the pace, so a frequency cycle shorter than the
            // burst cycle changes nothing.
            var totalTimeToDealDamage = burstCycle > frequencyCycle ? burstCycle : frequencyCycle;
            // Damage per hit divided by the cycle time, times the hits in one burst.
            var damagePerSecond = damagePerHit / totalTimeToDealDamage * shotsPerBurst;
            return damagePerSecond;
        }

        #endregion

        #region Equip/Unequip Helpers

        /// <summary>
        /// Gives the entity made from a weapon blueprint its weapon: the Weapon component over the
        /// blueprint's WeaponAttributes, announced to the weapons processor.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Weapon CreateWeaponComponent(Entity<Sim> weaponEntity, WeaponAttributes weaponAttributes, IEventBroadcaster eventBroadcaster)
        {
            // The component is already on the entity when the event is posted; with a null
            // broadcaster nothing is posted.
            var weapon = weaponEntity.AddComponent(Weapon.Reserve(weaponAttributes));
            eventBroadcaster?.Post(WeaponComponentAttachedEvent.GetEvent(weaponEntity, weaponAttributes));
            return weapon;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Entity<Sim> CreateWeaponEntity(EntityBlueprint weaponBlueprint,
            Entity<Sim> weaponOwner,
            WeaponBuffParentOption buffParentOption,
            EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // The owner's name and a count of its weapons keep names distinct when the same owner
            // equips the same blueprint more than once.
            var weaponArray = weaponOwner.GetComponent<WeaponEntityArray<Sim>>();
            // Example: a holder labelled Tank with two weapons in its array, equipping a blueprint
            // named Cannon, gives Tank's Cannon #2. A holder with no array counts as 0.
            var weaponName = new Name(
                $"{weaponOwner.DebugLabel}'s {weaponBlueprint.Name} #{(weaponArray != null ? weaponArray.AllWeapons.Count : 0)}");

            // The weapon is made where its holder stands, for the holder's commander; it is the
            // holder's child.
            var positionComponent = weaponOwner.GetComponent<PositionComponent>();
            // The entity is made at the Completed lifetime stage and is only created here: it
            // joins no weapon array until EquipWeapon. Without a holder position, HasPosition is
            // false and the zero vector fills Position.
            return entityProcess.MakeAndInitializeEntity(new EntityMakerPayload<SimCreationPayload>
            {
                Label = weaponName.ToString(),
                Blueprint = weaponBlueprint,
                LifetimeStage = EntityLifetimeStage.Completed,
                CreationPayload = new SimCreationPayload
                {
                    CommanderEntity = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(weaponOwner),
                    ParentEntity = weaponOwner,
                    HasPosition = positionComponent != null,
                    Position = positionComponent != null ? positionComponent.Position3 : Vector3.Zero,
                },
            });
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void EquipWeapon(Entity<Sim> weaponEntity,
            EntityBlueprint weaponBlueprint,
            Entity<Sim> weaponOwner,
            EntityProcess<Sim, SimCreationPayload> entityProcess,
            bool enabledOnEquip = true,
            bool temporaryWeapon = false)
        {
            var eventBroadcaster = entityProcess;

            var weaponEntityArray = weaponOwner.GetComponent<WeaponEntityArray<Sim>>();
            if (weaponEntityArray == null)
            {
                // An array is added on first equip; it stays on the holder even when the duplicate
                // check below throws.
                weaponEntityArray = weaponOwner.AddComponent(WeaponEntityArray<Sim>.Reserve(null));
            }
            // The duplicate test goes by blueprint, through GetWeaponMatchingBlueprint, across the
            // permanent and temporary lists; a second weapon from the same blueprint throws before
            // the weapon is added.
            if (GetWeaponMatchingBlueprint(weaponOwner, weaponBlueprint) != Entity<Sim>.None)
                throw new InvalidOperationException("The weapon sim already has one name-equal weapon.");

            // The temporaryWeapon flag picks the list, and UnequipWeapon must be given the same
            // flag to remove the weapon from that list.
            if (temporaryWeapon)
                weaponEntityArray.AddTemporaryWeapon(weaponEntity);
            else
                weaponEntityArray.AddPermanentWeapon(weaponEntity);

            var weapon = weaponEntity.GetComponent<Weapon>();
            weapon.HolderEntity = weaponOwner;
            // Both flags are read after the add, so they reflect whatever the array holds as
            // primary and leading at that point.
            weapon.PrimaryWeapon = weaponEntityArray.PrimaryWeapon == weaponEntity;
            weapon.LeadingWeapon = weaponEntityArray.LeadingWeapon == weaponEntity;

            // The event is posted before EnabledCount is zeroed, so a weapon equipped disabled is
            // announced first and disabled after; with enabledOnEquip true, EnabledCount is left
            // as it is.
            eventBroadcaster.Post(WeaponEquippedEvent<Sim>.GetEvent(weaponEntity, weaponOwner, temporaryWeapon));
            // Running starts last, after the owner link is in place; a weapon equipped disabled
            // waits for an enable request.
            if(!enabledOnEquip)
                weapon.EnabledCount = 0;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void UnequipWeapon(Entity<Sim> weaponEntity,
            IEventBroadcaster eventBroadcaster,
            bool temporaryWeapon = false)
        {
            var weaponComponent = weaponEntity.GetComponent<Weapon>();
            // Without a Weapon component nothing happens and no event is posted.
            if (weaponComponent == null)
                return;

            // The owner is read before the weapon lets go of it, further down.
            var weaponOwner = weaponComponent.HolderEntity;

            var weaponEntityArray = weaponOwner.GetComponent<WeaponEntityArray<Sim>>();
            // The weapon is removed only when the holder's array lists it; the event below is
            // posted either way.
            if (weaponEntityArray != null && weaponEntityArray.AllWeapons.Contains(weaponEntity))
            {
                if (temporaryWeapon)
                    weaponEntityArray.RemoveTemporaryWeapon(weaponEntity);
                else
                    weaponEntityArray.RemovePermanentWeapon(weaponEntity);
            }

            // After this, GetWeaponHolderFromWeapon returns None for the weapon.
            weaponComponent.HolderEntity = Entity<Sim>.None;
            // The broadcaster is used without a null check, so callers must pass one.
            eventBroadcaster.Post(WeaponUnequippedEvent<Sim>.GetEvent(weaponEntity, weaponOwner, temporaryWeapon));
        }

        /// <summary>
        /// Only the presence of an area-of-effect action is checked; its contents are not
        /// inspected.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsWeaponAOE(WeaponAttributes weaponAttributes)
        {
            // Area of effect here means a weapon whose hits splash over an area.
            return weaponAttributes.AreaOfEffectAction != null;
        }

        #endregion

        #region Weapon State Helpers

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static WeaponTriggerEventID GetEventIDForFromWeaponState(Type fromState)
        {
            // In builds without DEBUG, an unknown state type skips the assert and returns the
            // default event ID that TryGetValue leaves in the out value.
            var state = sFromWeaponStateMap.TryGetValue(fromState, out var eventID);
            Debug.Assert(state == true, $"Invalid weapon state: {fromState}");
            return eventID;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static WeaponTriggerEventID GetEventIDForToWeaponState(Type toState)
        {
            var state = sToWeaponStateMap.TryGetValue(toState, out var eventID);
            Debug.Assert(state == true, $"Invalid weapon state: {toState}");
            return eventID;
        }

        #endregion

        #region Event Response Helpers

        /// <summary>
        /// Killed-entity actions come only from the holder triggers, with the killer as executing
        /// entity and the killed entity as principal; target triggers are not run for this event.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void TriggerOnEntityKilledActions(Weapon weapon,
            Entity<Sim> killingEntity,
            Entity<Sim> killingEntityCommander,
            Entity<Sim> killedEntity,
            IEventBroadcaster eventBroadcaster)
        {
            TriggerEventResponse(
                weapon.Attributes.HolderEventTriggers,
                WeaponTriggerEventID.OnEntityKilled,
                killingEntity,
                killingEntityCommander,
                killedEntity,
                eventBroadcaster);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void TriggerEventResponse(Entity<Sim> weaponEntity, Weapon weapon,
            WeaponTriggerEventID eventID, IEventBroadcaster eventBroadcaster)
        {
            // None, which the uninitialized state maps to, and a missing broadcaster both end the
            // call with nothing queued.
            if (eventID == WeaponTriggerEventID.None || eventBroadcaster == null)
            {
                return;
            }

            var weaponOwner = weapon.HolderEntity;
            // The owner's commander is passed as the executing commander.
            var weaponOwnerCommander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(weaponOwner);

            switch (eventID)
            {
                case WeaponTriggerEventID.OnEntityKilled:
                    // OnEntityKilled is not handled here; it goes through TriggerOnEntityKilledActions.
                    throw new ArgumentOutOfRangeException(nameof(eventID), eventID, null);
                // Here the weapon entity is the executing entity, unlike
                // TriggerOnEntityKilledActions, which passes the killer.
                default:
                    // The holder's triggers run on the holder, the target's on the weapon's
                    // target entity.
                    TriggerEventResponse(
                        weapon.Attributes.HolderEventTriggers,
                        eventID,
                        weaponEntity,
                        weaponOwnerCommander,
                        weaponOwner,
                        eventBroadcaster);
                    // Target triggers run only for an entity target; a valid target with
                    // UseTargetEntity false runs the holder triggers alone.
                    if (weapon.Target.TargetIsValid && weapon.Target.UseTargetEntity)
                    {
                        TriggerEventResponse(
                            weapon.Attributes.TargetEventTriggers,
                            eventID,
                            weaponEntity,
                            weaponOwnerCommander,
                            weapon.Target.TargetEntity,
                            eventBroadcaster);
                    }
                    break;
            }
        }

        /// <summary>
        /// Every trigger of the event queues its action on the principal.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void TriggerEventResponse(
            EventTriggerCollection<WeaponTriggerEventID, WeaponSimEventTrigger> eventTriggers,
            WeaponTriggerEventID eventID,
            Entity<Sim> executingEntity,
            Entity<Sim> executingCommander,
            Entity<Sim> principal,
            IEventBroadcaster eventBroadcaster)
        {
            // A null collection or an invalid principal queues nothing.
            if (eventTriggers == null || !principal.IsValid)
            {
                return;
            }

            foreach (var trigger in eventTriggers)
            {
                // Null entries and triggers for other events are skipped; several triggers on the
                // same event each queue their action, in collection order.
                if (trigger == null || trigger.EventID != eventID)
                {
                    continue;
                }

                // A trigger whose action reference is missing or does not resolve is skipped
                // rather than posting an empty action.
                ActionBase action = trigger.TriggeredAction?.Resolved?.Action;
                if (action == null)
                {
                    continue;
                }

                // The action is queued with no completion event and no target; the principal is
                // passed as its own argument.
                eventBroadcaster.Post(EnqueueActionEvent.GetEvent(action, executingEntity, executingCommander, principal,
                    ActionCollectionCompletionEventType.None, Target<Sim>.None));
            }
        }

        /// <summary>
        /// Store the new target first, then broadcast the change, so listeners read the new target
        /// from the weapon. A null weapon is ignored.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Target<Sim> ChangeTargetForWeapon(Entity<Sim> weaponEntity, Weapon weapon, Target<Sim> newTarget, IEventBroadcaster eventBroadcaster)
        {
            if (weapon == null)
            {
                return Target<Sim>.None;
            }

            // An unchanged target returns at once, leaving TargetDirtyStatus as it was and posting
            // nothing.
            var previousTarget = weapon.Target;
            if (previousTarget == newTarget)
            {
                return newTarget;
            }

            // Update weapon to have new target
            weapon.Target = newTarget;
            // Setting a new target always marks it clean.
            weapon.TargetDirtyStatus = WeaponTargetDirtyStatus.Clean;

            // Broadcast for anyone that cares
            eventBroadcaster?.Post(WeaponTargetChangedEvent<Sim>.GetEvent(weaponEntity, previousTarget, newTarget));

            // The new target is returned whether or not a broadcaster was given.
            return newTarget;
        }

        #endregion

        #region Weapon Retrieval Helper

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Entity<TEntity> GetWeaponMatchingBlueprint<TEntity>(Entity<TEntity> weaponHolder,
            EntityBlueprint weaponBlueprint)
            where TEntity : EntityType
        {
            // A holder with no array gives default. The permanent list is searched before the
            // temporary one, and blueprints are compared with ==.
            var weaponArray = weaponHolder.GetComponent<WeaponEntityArray<TEntity>>();
            if (weaponArray == null)
                return default;

            var permanentWeaponArray = weaponArray.PermanentWeapons;
            for (var i = 0; i < permanentWeaponArray.Count; ++i)
            {
                var weaponEntity = permanentWeaponArray[i].WeaponEntity;
                // Entries without an initialization component never match.
                var blueprintComponent = weaponEntity.GetComponent<EntityInitializationComponent<TEntity>>();
                if (blueprintComponent != null && blueprintComponent.Blueprint == weaponBlueprint)
                    return weaponEntity;
            }

            var temporaryWeaponArray = weaponArray.TemporaryWeapons;
            for (var i = 0; i < temporaryWeaponArray.Count; ++i)
            {
                var weaponEntity = temporaryWeaponArray[i].WeaponEntity;
                var blueprintComponent = weaponEntity.GetComponent<EntityInitializationComponent<TEntity>>();
                if (blueprintComponent != null && blueprintComponent.Blueprint == weaponBlueprint)
                    return weaponEntity;
            }

            return default;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Entity<Sim> GetWeaponHolderFromWeapon(Entity<Sim> weaponEntity)
        {
            // A weapon without a Weapon component, or one whose holder UnequipWeapon has cleared,
            // yields None.
            var weapon = weaponEntity.GetComponent<Weapon>();
            return weapon != null ? weapon.HolderEntity : Entity<Sim>.None;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Vector2 GetWeaponPosition2(Entity<Sim> weaponEntity)
        {
            var position = GetWeaponPosition3(weaponEntity);
            // The 2D position keeps X and Z and drops Y, the plane IsTargetInWeaponRange measures
            // in.
            return new Vector2(position.X, position.Z);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Vector3 GetWeaponPosition3(Entity<Sim> weaponEntity)
        {
            // A held weapon is where its holder stands; a weapon without a holder is at its own
            // position, and at zero when it has none.
            var owner = GetWeaponHolderFromWeapon(weaponEntity);
            // The bool result is ignored; the null check on the out value decides whether the
            // holder has a position.
            owner.TryGetComponent<PositionComponent>(out var ownerPositionComponent);
            if (ownerPositionComponent != null)
                return ownerPositionComponent.Position3;

            if (weaponEntity.TryGetComponent<PositionComponent>(out var positionComponent))
                return positionComponent.Position3;

            return Vector3.Zero;
        }

        /// <summary>
        /// Whether the target is within the weapon's range, measured in 2D from the weapon: not
        /// nearer than MinRange, not farther than MaxRange; a weapon that ignores range reaches
        /// every target.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsTargetInWeaponRange(Entity<Sim> weaponEntity, Weapon weapon, Target<Sim> target)
        {
            // An invalid target is out of range even for a weapon that ignores range.
            if (!target.TargetIsValid)
                return false;

            if (weapon.Attributes.IgnoreRange)
                return true;

            var targetPosition = target.TargetPosition;
            // Squared distances avoid a square root. Example: MinRange 2 and MaxRange 10 give
            // bounds of 4 and 100. A target 1 away (1) is too near, one 5 away (25) is in range,
            // and one exactly 10 away (100) still counts.
            var distanceSquared = Vector2.SqrDistance(GetWeaponPosition2(weaponEntity), new Vector2(targetPosition.X, targetPosition.Z));
            return distanceSquared >= weapon.Attributes.MinRange * weapon.Attributes.MinRange
                && distanceSquared <= weapon.Attributes.MaxRange * weapon.Attributes.MaxRange;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static AggroComponent GetWeaponAggroComponent(Entity<Sim> weaponEntity)
        {
            // A weapon aggroes through its holder's aggro.
            var weaponHolder = GetWeaponHolderFromWeapon(weaponEntity);
            // A holder that is not alive gives null, as does a living holder without an
            // AggroComponent.
            return weaponHolder.IsAlive
                ? weaponHolder.TryGetComponent(out AggroComponent aggroComponent) ? aggroComponent : null
                : null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool WeaponTriggerEventIsTransitionIntoState(WeaponTriggerEventID eventID)
        {
            switch (eventID)
            {
                case WeaponTriggerEventID.OnIdleBegin:
                case WeaponTriggerEventID.OnCooldownBegin:
                case WeaponTriggerEventID.OnWindupBegin:
                // Burst events and OnEntityKilled count as transitions into a state.
                case WeaponTriggerEventID.OnBurstBegin:
                case WeaponTriggerEventID.OnBurstEnding:
                case WeaponTriggerEventID.OnBurstEnd:
                case WeaponTriggerEventID.OnBurstGraceBegin:
                case WeaponTriggerEventID.OnEntityKilled:
                case WeaponTriggerEventID.OnEjectRoundBegin:
                case WeaponTriggerEventID.OnReloadBegin:
                    return true;
                // The End events of idle, cooldown, windup, eject round, burst grace and reload
                // return false, while OnBurstEnding and OnBurstEnd above return true.
                case WeaponTriggerEventID.OnIdleEnd:
                case WeaponTriggerEventID.OnCooldownEnd:
                case WeaponTriggerEventID.OnWindupEnd:
                case WeaponTriggerEventID.OnEjectRoundEnd:
                case WeaponTriggerEventID.OnBurstGraceEnd:
                case WeaponTriggerEventID.OnReloadEnd:
                    return false;
                // Any other ID, None included, throws.
                default:
                    throw new ArgumentOutOfRangeException(nameof(eventID), eventID, null);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool TryGetWeaponHolderFromWeapon<TEntity, TWeaponComponent>(Entity<TEntity> weaponEntity, out Entity<TEntity> weaponHolder)
            where TEntity : EntityType
            where TWeaponComponent : WeaponComponentBase<TEntity, TWeaponComponent>, new()
        {
            var weaponComponent = weaponEntity.GetComponent<TWeaponComponent>();
            // When the entity has no component of that type, the holder is default and the method
            // returns false.
            weaponHolder = weaponComponent != null ? weaponComponent.HolderEntity : default;
            // A holder is reported only when it still lists this weapon in its array; otherwise
            // the out value is reset to default.
            if (weaponHolder == default)
                return false;

            var weaponArrayComponent = weaponHolder.GetComponent<WeaponEntityArray<TEntity>>();
            if (weaponArrayComponent != null && weaponArrayComponent.AllWeapons.Contains(weaponEntity))
                return true;

            weaponHolder = default;
            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Entity<TEntity> GetPrimaryWeapon<TEntity>(Entity<TEntity> weaponHolder)
            where TEntity : EntityType
        {
            var weaponArray = weaponHolder.GetComponent<WeaponEntityArray<TEntity>>();
            // A holder without a WeaponEntityArray gives default.
            return weaponArray != null ? weaponArray.PrimaryWeapon : default;
        }

        /// <summary>
        /// The caller passes the array; this method does not fetch it from the holder.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ChangePrimaryWeapon<TEntity>(Entity<TEntity> weaponHolder, WeaponEntityArray<TEntity> weaponEntityArray,
            Entity<TEntity> newPrimaryWeapon, IEventBroadcaster eventBroadcaster)
            where TEntity : EntityType
        {
            var oldPrimary = weaponEntityArray.PrimaryWeapon;
            // The old primary's flag is cleared only while that entity is alive. When the new
            // primary equals the old one, the same steps run: the flag ends up set and the event
            // is posted again.
            if (oldPrimary.IsAlive)
            {
                var oldPrimaryWeapon = oldPrimary.GetComponent<Weapon>();
                if (oldPrimaryWeapon != null)
                    oldPrimaryWeapon.PrimaryWeapon = false;
            }

            // A new primary without a Weapon component is still stored in the array and announced.
            var newPrimaryWeaponComponent = newPrimaryWeapon.GetComponent<Weapon>();
            if (newPrimaryWeaponComponent != null)
                newPrimaryWeaponComponent.PrimaryWeapon = true;
            // The write goes into the array's PrimaryWeapon slot.
            weaponEntityArray.PrimaryWeapon = newPrimaryWeapon;
            // The event is posted after the array write, so the array already holds the new
            // primary; nothing is posted for a null broadcaster.
            eventBroadcaster?.Post(PrimaryWeaponChangedEvent<TEntity>.GetEvent(newPrimaryWeapon, weaponHolder));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Entity<TEntity> GetLeadingWeapon<TEntity>(Entity<TEntity> weaponHolder)
            where TEntity : EntityType
        {
            var weaponArray = weaponHolder.GetComponent<WeaponEntityArray<TEntity>>();
            return weaponArray != null ? weaponArray.LeadingWeapon : default;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ChangeLeadingWeapon<TEntity>(Entity<TEntity> weaponHolder, WeaponEntityArray<TEntity> weaponEntityArray,
            Entity<TEntity> newLeadingWeapon, IEventBroadcaster eventBroadcaster)
            where TEntity : EntityType
        {
            // Only the leading flags change; the weapons stay where they are.
            var oldLeading = weaponEntityArray.LeadingWeapon;
            // The same order as ChangePrimaryWeapon: clear the old flag while the old weapon is
            // alive, set the new one if it has a Weapon, store it, then post.
            if (oldLeading.IsAlive)
            {
                var oldLeadingWeapon = oldLeading.GetComponent<Weapon>();
                if (oldLeadingWeapon != null)
                    oldLeadingWeapon.LeadingWeapon = false;
            }

            var newLeadingWeaponComponent = newLeadingWeapon.GetComponent<Weapon>();
            if (newLeadingWeaponComponent != null)
                newLeadingWeaponComponent.LeadingWeapon = true;
            // The write goes into the array's LeadingWeapon slot.
            weaponEntityArray.LeadingWeapon = newLeadingWeapon;
            eventBroadcaster?.Post(LeadingWeaponChangedEvent<TEntity>.GetEvent(newLeadingWeapon, weaponHolder));
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method and the evaluation of their
        /// arguments are removed from builds without DEBUG.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void AssertWeaponTargetMeetsRequirements(Entity<Sim> weaponEntity, Weapon weapon)
        {
            var weaponOwner = weapon.HolderEntity;
            var primaryTarget = weapon.Target.UseTargetEntity ? weapon.Target.TargetEntity : Entity<Sim>.None;
            // The target must be a living entity; with UseTargetEntity false, the checked entity
            // is None.
            Debug.Assert(primaryTarget.IsAlive);
            // This check measures in 3D and tests MaxRange only, unlike IsTargetInWeaponRange,
            // which measures in 2D and also tests MinRange.
            var dist = (weapon.Target.TargetPosition - GetWeaponPosition3(weaponEntity)).Magnitude;
            Debug.Assert(weapon.Attributes.IgnoreRange || dist <= weapon.Attributes.MaxRange);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Entity<TEntity> GetFirstAvailablePermanentWeapon<TEntity, TWeaponComponent>(
            Entity<TEntity> weaponHolder)
            where TEntity : EntityType
            where TWeaponComponent : WeaponComponentBase<TEntity, TWeaponComponent>, new()
        {
            // Only permanent weapons are searched; temporary ones are never returned.
            var weaponArray = weaponHolder.GetComponent<WeaponEntityArray<TEntity>>();
            if (weaponArray == null)
                return default;

            var permanentWeaponArray = weaponArray.PermanentWeapons;
            for (var i = 0; i < permanentWeaponArray.Count; ++i)
            {
                var weaponEntity = permanentWeaponArray[i].WeaponEntity;
                // Entries without a TWeaponComponent are skipped as well.
                var weaponComponent = weaponEntity.GetComponent<TWeaponComponent>();
                // Returns the first permanent weapon that is not busy with a target, or default
                // if every one is busy.
                if (weaponComponent == null || weaponComponent.Target.TargetIsValid)
                    continue;

                return weaponEntity;
            }

            return default;
        }

        #endregion
    }
}
