using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Turns each frame's weapon hit records into vital changes and keeps ability hit payloads in a
    /// list plus a set for lookup; each frame's hits go out in one HitEvent.
    /// </summary>
    public sealed class HitProcessor : SimProcessorBase, IUse<GameAttributes>
    {
        /// <summary>
        /// Initial capacity for the payload list, sized to one frame's expected hits.
        /// </summary>
        private const int kExpectedHitEventsPerFrame = 800;

        private Collection<HitEvent.EventPayload> mHitEventPayloads;
        private HashSet<HitEvent.EventPayload> mHitEventsToProcess;
        private Collection<WeaponHitEventRecord> mWeaponRecords;
        private GameAttributes mGameAttributes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mHitEventPayloads = new Collection<HitEvent.EventPayload>(kExpectedHitEventsPerFrame);
            mHitEventsToProcess = new HashSet<HitEvent.EventPayload>();
            mWeaponRecords = new Collection<WeaponHitEventRecord>(kExpectedHitEventsPerFrame);

            entityProcess.AddHandler<AbilityHitEvent>(OnAbilityHitEvent);
            entityProcess.AddHandler<WeaponHitEvent>(OnWeaponHitEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveHandler<AbilityHitEvent>(OnAbilityHitEvent);
            entityProcess.RemoveHandler<WeaponHitEvent>(OnWeaponHitEvent);

            mHitEventPayloads = null;
            mHitEventsToProcess = null;
            mWeaponRecords = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess,
            IConsistencyRecord consistencyRecord)
        {
            // Records gathered from this frame's weapon hits

            // Translate records into payloads
            for (int i = 0; i < mWeaponRecords.Length; i++)
            {
                WeaponHitEventRecord record = mWeaponRecords[i];
                Entity<Sim> source = record.SourceEntity;
                Entity<Sim> target = record.Target.TargetEntity;
                WeaponAttributes weaponAttributes = record.WeaponAttributes;

                // The weapon's amount per bullet goes through the vitals rules; weapon hits can kill
                VitalsProcessor.ApplyVitalChangeToEntity(target, Target<Sim>.Create(source), source,
                    Real.IntValue(weaponAttributes.Amount), weaponAttributes.Operator,
                    weaponAttributes.DamageModifiers, weaponAttributes.VitalsExclusionAttributes, true,
                    mGameAttributes, entityProcess, false);
                VitalsProcessor.PostVitalFirstEngagementEvent(target, record.Target, record.WeaponEntity, entityProcess);

                // The host hears of the hit through this frame's HitEvent
                AddHitEventPayload(new HitEvent.EventPayload(source, target,
                    HitHelper.GetHitType(weaponAttributes), record.ShotDirection));
            }
            mWeaponRecords.Clear();

            if (mHitEventPayloads.Length > 0)
            {
                entityProcess.Post(HitEvent.GetEvent(mHitEventPayloads.Clone()));
            }

            // Consume payloads
            mHitEventPayloads.Clear();
            mHitEventsToProcess.Clear();

            // Ensure memory is correct
            VerifyHitEventPayloads();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnAbilityHitEvent(AbilityHitEvent ev)
        {
            AddHitEventPayload(ev.Payload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnWeaponHitEvent(WeaponHitEvent ev)
        {
            AddWeaponHitRecord(ev.Record);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddHitEventPayload(HitEvent.EventPayload payload)
        {
            // Only add hits from the simulation
            if (!payload.IsValid())
            {
                return;
            }

            // Track here too; a hit equal to one already queued this frame is queued once
            if (!mHitEventsToProcess.Add(payload))
            {
                return;
            }

            // Add hits from parties that actually exist
            mHitEventPayloads.Add(payload);

            // Ensure that the collection is tracking things correctly
            VerifyHitEventPayload(payload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddWeaponHitRecord(WeaponHitEventRecord record)
        {
            mWeaponRecords.Add(record);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private void VerifyHitEventPayloads()
        {
            // This ensures that memory is being managed properly
            for (int i = 0; i < mHitEventPayloads.Length; i++)
            {
                // Make sure it also exists in the lookup set
                if (!mHitEventsToProcess.Contains(mHitEventPayloads[i]))
                {
                    Assert.That(false, "Tried to process a payload that was not being tracked in the separate lookup set..");
                }
            }
            if (mHitEventsToProcess.Count > 0)
            {
                Assert.That(false, "{0} entries were in the lookup set that was not queued for processing in the collection", mHitEventsToProcess.Count);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private void VerifyHitEventPayload(HitEvent.EventPayload payload)
        {
            // How many are the same as we are checking?
            int count = 0;
            for (int i = 0; i < mHitEventPayloads.Length; i++)
            {
                if (payload.Equals(mHitEventPayloads[i]))
                {
                    count++;
                }
            }
            // Should only be 1 or otherwise it is being saved multiple times or not at all?
            if (count != 1)
            {
                Assert.That(false, "{0} entries were in the collection that was either 0 or greater than 1! Likely issue from our own collection ability for clones in certain modes.",
                    count);
            }

            if (!mHitEventsToProcess.Contains(payload))
            {
                Assert.That(false, "Tried to process a payload that was not being tracked in the separate lookup set..");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Bind(GameAttributes service)
        {
            mGameAttributes = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service)
        {
            mGameAttributes = null;
        }
    }
}
