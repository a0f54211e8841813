using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Collections.Factories;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Services;
using Carbon.Simulation.Data;
using static Carbon.Core.Log;

namespace Carbon.Simulation
{
    /// <summary>
    /// Turns each frame's weapon hit records into damage events and keeps ability hit payloads in a
    /// list plus a set for lookup.
    /// </summary>
    public sealed class HitProcessor : SimProcessorBase
    {
        /// <summary>
        /// Initial capacity for the payload list, sized to one frame's expected hits.
        /// </summary>
        private const int kExpectedHitEventsPerFrame = 800;

        private Collection<HitEvent.EventPayload> mHitEventPayloads;
        private HashSet<HitEvent.EventPayload> mHitEventsToProcess;
        private Collection<WeaponHitEventRecord> mWeaponRecords;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mHitEventPayloads = Collections.New(SizeKind.Medium, kExpectedHitEventsPerFrame);
            mHitEventsToProcess = new HashSet<HitEvent.EventPayload>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mHitEventPayloads = null;
            mHitEventsToProcess = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess,
            IConsistencyRecord consistencyRecord)
        {
            // Get records from chamber cache
            mWeaponRecords = WeaponChamberProcessor.GetWeaponHitRecords();

            // Translate records into payloads
            for (int i = 0; i < mWeaponRecords.Length; i++)
            {
                Entity<Sim> source = mWeaponRecords[i].Source;
                Entity<Sim> target = mWeaponRecords[i].Target;

                // Send DamageEvent with all payload variables
                Event<EntityDamageEvent>.Broadcast(EntityDamageEvent.GetEvent(
                    target, mWeaponRecords[i].TotalPreMitigatedDamage, EntityDamageType.Direct,
                    mWeaponRecords[i].TotalPreMitigatedDamage, source,
                    mWeaponRecords[i].WeaponHash, mWeaponRecords[i].Resistances));

                Event<DamageHitHostEvent>.Broadcast(DamageHitHostEvent.GetEvent(
                    source, target));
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

            // Add hits from parties that actually exist
            mHitEventPayloads.Add(payload);

            // Track here too
            mHitEventsToProcess.Add(payload);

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
                    Abort("Tried to process a payload that was not being tracked in the separate lookup set..");
                }
            }
            if (mHitEventsToProcess.Count > 0)
            {
                Abort("{0} entries were in the lookup set that was not queued for processing in the collection", mHitEventsToProcess.Count);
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
                Abort("{0} entries were in the collection that was either 0 or greater than 1! Likely issue from our own collection ability for clones in certain modes.",
                    count);
            }

            if (!mHitEventsToProcess.Contains(payload))
            {
                Abort("Tried to process a payload that was not being tracked in the separate lookup set..");
            }
        }
    }
}
