using System;
using System.Collections.Generic;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Components;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Events.Messages;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Name = Carbon.Core.Name;
using Transform2D = Carbon.Core.Transform2D;
using Transform3D = Carbon.Core.Transform3D;

namespace Carbon.Simulation
{
    public static class WeaponHelper
    {
        /// <summary>
        /// Maps a weapon state type to the trigger event raised when leaving that state;
        /// sToWeaponStateMap maps the same types to the trigger raised on entering.
        /// </summary>
        private static readonly Dictionary<Type, WeaponTriggerEventID> sFromWeaponStateMap;
        private static readonly Dictionary<Type, WeaponTriggerEventID> sToWeaponStateMap;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static WeaponHelper()
        {
            sFromWeaponStateMap = new Dictionary<Type, WeaponTriggerEventID>
                                  {
                                      { typeof(CooldownState), WeaponTriggerEventID.OnCooldownFromState },
                                      { typeof(HitState), WeaponTriggerEventID.OnHitFromState },
                                      { typeof(NoneState), WeaponTriggerEventID.OnNoneFromState },
                                      { typeof(ReadyState), WeaponTriggerEventID.OnReadyFromState },
                                      { typeof(CacheTargetState), WeaponTriggerEventID.OnCacheTargetFromState },
                                      { typeof(ReloadState), WeaponTriggerEventID.OnReloadFromState },
                                      { typeof(WindupState), WeaponTriggerEventID.OnWindupFromState }
                                  };

            sToWeaponStateMap = new Dictionary<Type, WeaponTriggerEventID>
                                {
                                    { typeof(CooldownState), WeaponTriggerEventID.OnCooldownToState },
                                    { typeof(HitState), WeaponTriggerEventID.OnHitToState },
                                    { typeof(NoneState), WeaponTriggerEventID.OnNoneToState },
                                    { typeof(ReadyState), WeaponTriggerEventID.OnReadyToState },
                                    { typeof(CacheTargetState), WeaponTriggerEventID.OnCacheTargetToState },
                                    { typeof(ReloadState), WeaponTriggerEventID.OnReloadToState },
                                    { typeof(WindupState), WeaponTriggerEventID.OnWindupToState }
                                };
        }

        #region DPS Calculation

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Real CalculateDamagePerSecond(WeaponAttributes weaponAttributes)
        {
            // Reload is stored in ticks, so it is divided by TicksPerSecond to turn it into
            // seconds like the other timings.
            return CalculateDamagePerSecond(
                weaponAttributes.Hits.WeaponDamages.Value,
                weaponAttributes.Hits.Frequency.Value,
                weaponAttributes.Hits.ShotsPerBurst.Value,
                weaponAttributes.Timings.Burst.Value,
                weaponAttributes.Timings.Cooldown.Value,
                weaponAttributes.Timings.Windup.Value,
                weaponAttributes.TimingsInTicks.Reload / Sim.Attributes.TicksPerSecond);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Real CalculateDamagePerSecond(Real damagePerHit, int frequency, int shotsPerBurst,
            Real burstTime, Real cooldownTime, Real windupTime, Real reloadTime)
        {
            Debug.Assert(frequency >= 1);
            Debug.Assert(shotsPerBurst >= 1);
            Debug.Assert(burstTime >= 0);
            Debug.Assert(cooldownTime >= 0);
            Debug.Assert(windupTime >= 0);
            Debug.Assert(reloadTime >= 0);
            // Example: burst 1 s, 4 shots, cooldown 2, windup 0.5, reload 2, frequency 3. Time per
            // hit is 0.25, the burst cycle is 2 + 0.5 + 0.5 + 1 = 4, the frequency cycle is 0.75,
            // the longer is 4, and 10 damage per hit gives 10 / 4 * 4 = 10 DPS.
            var timePerHit = burstTime / shotsPerBurst;
            var burstCycle = cooldownTime
                             + windupTime
                             + (reloadTime / shotsPerBurst)
                             + burstTime;
            var frequencyCycle = timePerHit * frequency;
            // The slower of the two cycles limits the damage rate; if both are zero the division
            // has no guard.
            var totalTimeToDealDamage = burstCycle > frequencyCycle ? burstCycle : frequencyCycle;
            var damagePerSecond = damagePerHit / totalTimeToDealDamage * shotsPerBurst;
            return damagePerSecond;
        }

        #endregion

        #region Equip/Unequip Helpers

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Entity<Sim> CreateWeaponEntity(EntityBlueprint weaponBlueprint,
            Entity<Sim> weaponOwner,
            WeaponBuffParentOption buffParentOption,
            EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // A six-character random suffix keeps names distinct when the same owner equips the
            // same blueprint more than once.
            var weaponName = new Name(
                $"{weaponOwner.GetName()}'s {weaponBlueprint.GetName()} #{Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant()}");

            return entityProcess.CreateSimWeapon(weaponName, weaponBlueprint, weaponOwner, buffParentOption);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void EquipWeapon(Entity<Sim> weaponEntity,
            EntityBlueprint weaponBlueprint,
            Entity<Sim> weaponOwner,
            EntityProcess<Sim, SimCreationPayload> entityProcess,
            bool enabledOnEquip = true,
            bool temporaryWeapon = false)
        {
            var eventBroadcaster = entityProcess.GetEventBroadcaster();
            var eventSystem = entityProcess.GetEventSystem();

            var weaponArrayComponent = weaponOwner.AsComponentContainer<WeaponArrayComponent>();
            ref var weaponEntityArray = ref temporaryWeapon ? ref weaponArrayComponent.TemporaryWeaponArray : ref weaponArrayComponent.PermanentWeaponArray;
            // Each array may hold at most one weapon per blueprint.
            if (weaponEntityArray.HasWeaponWithBlueprint(weaponBlueprint))
                throw new InvalidOperationException("The weapon sim already has one name-equal weapon.");

            var entityComponent = weaponEntity.AsComponentContainer<EntityComponent>();
            // The entity component is added to the broadcaster before the weapon is placed in the
            // array and equipped.
            entityComponent.AddToFirst(eventBroadcaster, false);

            weaponEntityArray.AddWeapon(weaponEntity);

            var weaponComponent = weaponEntity.AsComponentContainer<WeaponComponent>();
            weaponComponent.EquipWeaponWith(weaponOwner, eventSystem);

            var weapon = weaponEntity.Component<Weapon>();
            // Only the first aggro entry with a non-zero radius creates an AggroComponent; the
            // rest are ignored.
            foreach(var aggro in weapon.WeaponAttributes.Aggro.AggroEntries)
            {
                if(aggro.Radius == .0f)
                    continue;
                var aggroComp = weaponEntity.Construct<AggroComponent>();
                aggroComp.SetAggro(aggro.Radius, aggro.AggroMapping);
                break;
            }

            weapon.OnEquipped(weaponOwner);
            ((WeaponEntityArray<Sim>)weaponEntityArray).WeaponEquippedDelegate?.Invoke(weaponEntity);
            // Running starts last, after the owner link, aggro, OnEquipped and the equipped
            // delegate are all in place.
            if(enabledOnEquip)
                weaponComponent.StartRunning(eventSystem);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void UnequipWeapon(Entity<Sim> weaponEntity,
            EntityProcess<Sim, SimCreationPayload> entityProcess,
            bool temporaryWeapon = false)
        {
            var weaponComponent = weaponEntity.AsComponentContainer<WeaponComponent>();
            // The owner is read before UnequipWeaponFrom, which is called further down.
            var weaponOwner = weaponComponent.WeaponOwner;

            var eventBroadcaster = entityProcess.GetEventBroadcaster();
            var weapon = weaponEntity.Component<Weapon>();
            // Mirrors the equip check on entry count: the equip path skips zero-radius entries and
            // can leave no AggroComponent, so this unlink has no such guard.
            if(weapon.WeaponAttributes.Aggro.AggroEntries.Count > 0)
                weaponEntity.Component<AggroComponent>().Unlink(eventBroadcaster);

            weaponComponent.UnequipWeaponFrom(weaponOwner);

            var weaponArrayComponent = weaponOwner.AsComponentContainer<WeaponArrayComponent>();
            // temporaryWeapon must match the flag used at equip time, or the removal targets the
            // wrong array.
            ref var weaponEntityArray = ref temporaryWeapon ? ref weaponArrayComponent.TemporaryWeaponArray : ref weaponArrayComponent.PermanentWeaponArray;
            weaponEntityArray.RemoveWeapon(weaponEntity);
            ((WeaponEntityArray<Sim>)weaponEntityArray).WeaponUnequippedDelegate?.Invoke(weaponEntity);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsWeaponAOE(WeaponAttributes weaponAttributes)
        {
            // Area of effect here means a projectile hit that carries an explosion area.
            return weaponAttributes.Targeting.OnHit.HitType == HitType.Projectile
                   && weaponAttributes.Targeting.OnHit.ExplosionAttributes.Area.HasValue;
        }

        #endregion

        #region Weapon State Helpers

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static WeaponTriggerEventID GetEventIDForFromWeaponState(Type fromState)
        {
            // Unknown state types are asserted in debug builds only; release builds return the
            // default event id.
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

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void TriggerOnEntityKilledActions(Weapon weapon,
            Entity<Sim> killingEntity,
            Entity<Sim> killingEntityCommander,
            Entity<Sim> killedEntity,
            IEventBroadcaster eventBroadcaster)
        {
            TriggerEventResponse(
                weapon.WeaponAttributes.OnKilledActions,
                WeaponTriggerEventID.OnKilled,
                killingEntity,
                killingEntityCommander,
                killedEntity,
                eventBroadcaster);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void TriggerEventResponse(Entity<Sim> weaponEntity, Weapon weapon,
            WeaponTriggerEventID eventID, IEventBroadcaster eventBroadcaster)
        {
            var weaponOwner = weapon.WeaponOwner;
            // The owner's commander is passed as both the executing commander and the principal.
            var weaponOwnerCommander = weaponOwner.AsComponentContainer<VitalOwnerComponent>().Owner;

            switch (eventID)
            {
                case WeaponTriggerEventID.OnCooldownToState:
                case WeaponTriggerEventID.OnHitToState:
                case WeaponTriggerEventID.OnNoneToState:
                case WeaponTriggerEventID.OnReadyToState:
                case WeaponTriggerEventID.OnCacheTargetToState:
                case WeaponTriggerEventID.OnReloadToState:
                case WeaponTriggerEventID.OnWindupToState:
                    TriggerEventResponse(
                        weapon.WeaponAttributes.OnStateTransitionToActions,
                        eventID,
                        weaponEntity,
                        weaponOwnerCommander,
                        weaponOwnerCommander,
                        eventBroadcaster);
                    break;
                case WeaponTriggerEventID.OnCooldownFromState:
                case WeaponTriggerEventID.OnHitFromState:
                case WeaponTriggerEventID.OnNoneFromState:
                case WeaponTriggerEventID.OnReadyFromState:
                case WeaponTriggerEventID.OnCacheTargetFromState:
                case WeaponTriggerEventID.OnReloadFromState:
                case WeaponTriggerEventID.OnWindupFromState:
                    TriggerEventResponse(
                        weapon.WeaponAttributes.OnStateTransitionFromActions,
                        eventID,
                        weaponEntity,
                        weaponOwnerCommander,
                        weaponOwnerCommander,
                        eventBroadcaster);
                    break;
                case WeaponTriggerEventID.OnFire:
                    TriggerEventResponse(
                        weapon.WeaponAttributes.OnFireActions,
                        eventID,
                        weaponEntity,
                        weaponOwnerCommander,
                        weaponOwnerCommander,
                        eventBroadcaster);
                    break;
                default:
                    // OnKilled is not handled here; it goes through TriggerOnEntityKilledActions.
                    throw new ArgumentOutOfRangeException(nameof(eventID), eventID, null);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void TriggerEventResponse(
            EventTriggerCollection<WeaponTriggerEventID, WeaponSimEventTrigger> eventTriggers,
            WeaponTriggerEventID eventID,
            Entity<Sim> executingEntity,
            Entity<Sim> executingCommander,
            Entity<Sim> principal,
            IEventBroadcaster eventBroadcaster)
        {
            eventTriggers.ExecuteEventByID(
                eventID,
                executingEntity,
                executingCommander,
                principal,
                eventBroadcaster);
        }

        #endregion

        #region Weapon Retrieval Helper

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Entity<TEntity> GetWeaponMatchingBlueprint<TEntity>(Entity<TEntity> weaponHolder,
            EntityBlueprint weaponBlueprint)
            where TEntity : EntityType
        {
            var weaponArray = weaponHolder.AsComponentContainer<WeaponArrayComponent>();
            var permanentWeaponArray = weaponArray.PermanentWeaponArray;
            // Permanent weapons are searched before temporary ones, so the permanent match wins
            // when both exist.
            for (var i = 0; i < permanentWeaponArray.Count; ++i)
            {
                var weaponEntity = permanentWeaponArray[i];
                var blueprintComponent = weaponEntity.Component<BlueprintOwnerComponent>();
                if (blueprintComponent.Attributes.Blueprint == weaponBlueprint)
                    return weaponEntity;
            }

            var temporaryWeaponArray = weaponArray.TemporaryWeaponArray;
            for (var i = 0; i < temporaryWeaponArray.Count; ++i)
            {
                var weaponEntity = temporaryWeaponArray[i];
                var blueprintComponent = weaponEntity.Component<BlueprintOwnerComponent>();
                if (blueprintComponent.Attributes.Blueprint == weaponBlueprint)
                    return weaponEntity;
            }

            return default;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Entity<Sim> GetWeaponHolderFromWeapon(Entity<Sim> weaponEntity)
        {
            return weaponEntity.Component<Weapon>().WeaponOwner;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Vector2 GetWeaponPosition2(Entity<Sim> weaponEntity)
        {
            ref var owner = ref weaponEntity.Component<VitalOwnerComponent>();
            // The weapon's own position is used only when it is independent, and it is the local
            // position. Otherwise the owner's world position is used, and zero when the owner has
            // none.
            owner.Owner.TryGetComponent<SpatialComponent>(out var ownerSpatialComponent);
            if (weaponEntity.TryGetComponent<SpatialComponent>(out var spatialComponent)
                && spatialComponent.DependencyState == SpatialDependencyState.Independent)
                return spatialComponent.State.LocalPosition;

            if (ownerSpatialComponent != null)
                return ownerSpatialComponent.State.WorldPosition;

            return Vector2.Zero;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Vector3 GetWeaponPosition3(Entity<Sim> weaponEntity)
        {
            ref var owner = ref weaponEntity.Component<VitalOwnerComponent>();
            // Same fallback order as GetWeaponPosition2, using the facing component.
            owner.Owner.TryGetComponent<FacingComponent_V1>(out var ownerFacingComponent);
            if (weaponEntity.TryGetComponent<FacingComponent_V1>(out var facingComponent)
                && facingComponent.DependencyState == SpatialDependencyState.Independent)
                return facingComponent.State.LocalPosition;

            if (ownerFacingComponent != null)
                return ownerFacingComponent.State.WorldPosition;

            return Vector3.Zero;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Real GetWeaponRadius(Entity<Sim> weaponEntity)
        {
            return weaponEntity.Component<SizeClassComponent>().State.Value.CollisionRadius;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static AggroComponent GetWeaponAggroComponent(Entity<Sim> weaponEntity)
        {
            return weaponEntity.IsAlive
                ? weaponEntity.TryGetComponent(out AggroComponent aggroComponent) ? aggroComponent : null
                : null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool WeaponTriggerEventIsTransitionIntoState(WeaponTriggerEventID eventID)
        {
            switch (eventID)
            {
                case WeaponTriggerEventID.OnNoneToState:
                case WeaponTriggerEventID.OnReadyToState:
                case WeaponTriggerEventID.OnCooldownToState:
                case WeaponTriggerEventID.OnWindupToState:
                // OnFire and OnKilled count as transitions into a state.
                case WeaponTriggerEventID.OnFire:
                case WeaponTriggerEventID.OnHitToState:
                case WeaponTriggerEventID.OnKilled:
                case WeaponTriggerEventID.OnCacheTargetToState:
                case WeaponTriggerEventID.OnReloadToState:
                    return true;
                case WeaponTriggerEventID.OnNoneFromState:
                case WeaponTriggerEventID.OnReadyFromState:
                case WeaponTriggerEventID.OnCooldownFromState:
                case WeaponTriggerEventID.OnWindupFromState:
                case WeaponTriggerEventID.OnHitFromState:
                case WeaponTriggerEventID.OnCacheTargetFromState:
                case WeaponTriggerEventID.OnReloadFromState:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException(nameof(eventID), eventID, null);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool TryGetWeaponHolderFromWeapon<TEntity, TWeaponComponent>(Entity<TEntity> weaponEntity, out Entity<TEntity> weaponHolder)
            where TEntity : EntityType
            where TWeaponComponent : WeaponComponentBase<TEntity, TWeaponComponent>, new()
        {
            weaponHolder = weaponEntity.AsComponentContainer<TWeaponComponent>().WeaponOwner;
            // A holder is reported only when it still lists this weapon in one of its arrays;
            // otherwise the out value is reset to default.
            if (weaponHolder == default)
                return false;

            var weaponArrayComponent = weaponHolder.AsComponentContainer<WeaponArrayComponent>();
            if (weaponArrayComponent.PermanentWeaponArray.Contains(weaponEntity))
                return true;

            if (weaponArrayComponent.TemporaryWeaponArray.Contains(weaponEntity))
                return true;

            weaponHolder = default;
            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Entity<TEntity> GetPrimaryWeapon<TEntity>(Entity<TEntity> weaponHolder)
            where TEntity : EntityType
        {
            return weaponHolder.AsComponentContainer<WeaponArrayComponent>().PrimaryWeapon;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ChangePrimaryWeapon<TEntity>(Entity<TEntity> weaponHolder, WeaponEntityArray<TEntity> weaponEntityArray,
            Entity<TEntity> newPrimaryWeapon, IEventBroadcaster eventBroadcaster)
            where TEntity : EntityType
        {
            ref var oldPrimary = ref weaponHolder.Component<WeaponArrayComponent>().PermanentWeaponArray.PrimaryWeapon;
            if (oldPrimary.IsAlive)
            {
                ref var oldPrimarySpatialComponent = ref oldPrimary.Component<SpatialComponent>();
                // An attached old primary is detached but keeps its local position and rotation,
                // read before and written back after ChangeWorldRelation.
                if (oldPrimarySpatialComponent.DependencyState != SpatialDependencyState.Independent)
                {
                    var position = oldPrimarySpatialComponent.State.LocalPosition;
                    var rotation = oldPrimarySpatialComponent.State.LocalRotation;
                    oldPrimarySpatialComponent.ChangeWorldRelation(
                        weaponHolder, SpatialDependencyState.Independent, eventBroadcaster);
                    oldPrimarySpatialComponent.State.LocalPosition = position;
                    oldPrimarySpatialComponent.State.LocalRotation = rotation;
                    Trace.Assert(oldPrimarySpatialComponent.DependencyState == SpatialDependencyState.Independent);
                }

                ref var oldPrimaryWeapon = ref oldPrimary.Component<Weapon>();
                oldPrimaryWeapon.PrimaryWeapon = false;
            }

            ref var newPrimarySpatialComponent = ref newPrimaryWeapon.Component<SpatialComponent>();
            var offset = weaponEntityArray.PrimaryWeaponOffset;
            // The array's primary offset is turned into world space through the holder before the
            // new primary is attached.
            var worldPOffset = weaponHolder.AsComponentContainer<SpatialComponent>().ToWorldPosition(offset.Position);
            var worldROffset = weaponHolder.AsComponentContainer<SpatialComponent>().ToWorldRotation(offset.Rotation);
            var worldRelation = new SpatialComponent.WorldRelation(
                weaponHolder,
                SpatialDependencyState.DependencyPrioritizeClientState,
                worldPOffset,
                worldROffset);
            newPrimarySpatialComponent.ChangeWorldRelation(worldRelation, eventBroadcaster);

            ref var newPrimaryWeaponComponent = ref newPrimaryWeapon.Component<Weapon>();
            newPrimaryWeaponComponent.PrimaryWeapon = true;
            // The write goes through a ref into the permanent array's PrimaryWeapon slot.
            oldPrimary = newPrimaryWeapon;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Entity<TEntity> GetLeadingWeapon<TEntity>(Entity<TEntity> weaponHolder)
            where TEntity : EntityType
        {
            return weaponHolder.AsComponentContainer<WeaponArrayComponent>().LeadingWeapon;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ChangeLeadingWeapon<TEntity>(Entity<TEntity> weaponHolder, WeaponEntityArray<TEntity> weaponEntityArray,
            Entity<TEntity> newLeadingWeapon, IEventBroadcaster eventBroadcaster)
            where TEntity : EntityType
        {
            // Unlike the primary swap, the old leading weapon keeps its spatial attachment; only
            // its flag is cleared.
            ref var oldLeading = ref weaponHolder.Component<WeaponArrayComponent>().PermanentWeaponArray.LeadingWeapon;
            if (oldLeading.IsAlive)
            {
                ref var oldLeadingWeapon = ref oldLeading.Component<Weapon>();
                oldLeadingWeapon.LeadingWeapon = false;
            }

            ref var newLeadingSpatialComponent = ref newLeadingWeapon.Component<SpatialComponent>();
            var offset = weaponEntityArray.LeadingWeaponOffset;
            var worldPOffset = weaponHolder.AsComponentContainer<SpatialComponent>().ToWorldPosition(offset.Position);
            var worldROffset = weaponHolder.AsComponentContainer<SpatialComponent>().ToWorldRotation(offset.Rotation);
            var worldRelation = new SpatialComponent.WorldRelation(
                weaponHolder,
                SpatialDependencyState.DependencyPrioritizeClientState,
                worldPOffset,
                worldROffset);
            newLeadingSpatialComponent.ChangeWorldRelation(worldRelation, eventBroadcaster);

            ref var newLeadingWeaponComponent = ref newLeadingWeapon.Component<Weapon>();
            newLeadingWeaponComponent.LeadingWeapon = true;
            // The write goes through a ref into the permanent array's LeadingWeapon slot.
            oldLeading = newLeadingWeapon;
        }

        [System.Diagnostics.Conditional("DEBUG")]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void AssertWeaponTargetMeetsRequirements(Entity<Sim> weaponEntity, Weapon weapon)
        {
            var weaponOwner = weapon.WeaponOwner;
            var primaryTarget = AggroHandler.GetPrimaryTarget(weaponOwner.Component<AggroComponent>());
            Debug.Assert(primaryTarget.IsAlive);
            var weaponOwnerSpatial = weaponOwner.AsComponentContainer<SpatialComponent>();
            var primaryTargetSpatial = primaryTarget.AsComponentContainer<SpatialComponent>();
            var dist = (primaryTargetSpatial.State.WorldPosition - weaponOwnerSpatial.State.WorldPosition).FastLength;
            Debug.Assert(dist <= weapon.WeaponAttributes.Targeting.MaxRange);
            Vector2 lookDir;
            lookDir = (primaryTargetSpatial.State.WorldPosition - weaponOwnerSpatial.State.WorldPosition)
                .DivideNoThrow(dist);
            var angleMagnitudeValue = weapon.WeaponAttributes.Targeting.WindupFacingAngle.Value;
            // WindupFacingAngle is a fraction of a full turn, from 0 to 0.5. Example: 0.25 gives
            // 2π × 0.25 = π/2 radians. The value is clamped up to Tolerance.Angle first.
            Debug.Assert(angleMagnitudeValue >= 0 && angleMagnitudeValue <= .5f);
            Real angleRadians = 2f * Real.Pi * Coercion.ClampAbove(angleMagnitudeValue, Tolerance.Angle);

            Debug.Assert(QuaternionCalc.DirectionAlignedWithRotation(lookDir, weaponOwnerSpatial.State.Rotation, angleRadians));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Entity<TEntity> GetFirstAvailablePermanentWeapon<TEntity, TWeaponComponent>(
            Entity<TEntity> weaponHolder)
            where TEntity : EntityType
            where TWeaponComponent : WeaponComponentBase<TEntity, TWeaponComponent>, new()
        {
            var permanentWeaponArray = weaponHolder.Component<WeaponArrayComponent>().PermanentWeaponArray;
            for (var i = 0; i < permanentWeaponArray.Count; ++i)
            {
                ref var weaponEntity = ref permanentWeaponArray[i];
                ref var weaponComponent = ref weaponEntity.Component<TWeaponComponent>();
                // Returns the first permanent weapon whose attached agent is inactive, or default
                // if every one is busy.
                if (weaponComponent.AttachedAgent.Agent.IsActive)
                    continue;

                return weaponEntity;
            }

            return default;
        }

        #endregion
    }
}
