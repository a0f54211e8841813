/*
 * Two pooled external events each carry an owner entity, a LocID, a visibility flag and format
 * parameters; the progress event also carries a current value, a target value and an icon. Each is
 * built through its static GetEvent, which takes an instance from the event pool and sets every
 * field. Clone calls GetEvent with the instance's own values, and OnEventReleased resets every
 * field before the instance can be reused.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Memory;
using Carbon.Core.Numerics.Q64;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class UpdateMissionProgressEvent<TEntity> : ExternalEvent<UpdateMissionProgressEvent<TEntity>> where TEntity : EntityType
    {
        const int kExpectedNumberOfProgressFormat = 3;

        Entity<TEntity> mProgressOwner;
        string mLocID;
        Real mCurrentValue;
        Real mTargetValue;
        bool mIsVisible;
        StreamableAssetDescriptor mIcon;

        /// <summary>
        /// This collection is not reassigned after construction. GetEvent fills it through
        /// SetCountAuto and OnEventReleased empties it.
        /// </summary>
        public readonly Collection<object> FormatParameters;


        /// <summary>
        /// The setters here and below are private, so only GetEvent and OnEventReleased change an
        /// event's values.
        /// </summary>
        public Entity<TEntity> ProgressOwner
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mProgressOwner;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                mProgressOwner = value;
            }
        }

        public string LocID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mLocID;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                mLocID = value;
            }
        }

        public Real CurrentValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mCurrentValue;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                mCurrentValue = value;
            }
        }

        public Real TargetValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mTargetValue;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                mTargetValue = value;
            }
        }

        public bool IsVisible
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mIsVisible;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                mIsVisible = value;
            }
        }

        public StreamableAssetDescriptor Icon
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mIcon;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                mIcon = value;
            }
        }

        /// <summary>
        /// Runs once for each TEntity the event is used with, before first use. It checks TEntity
        /// with MemoryHelper.IsQReferenceType through DebugFlow.Ensure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static UpdateMissionProgressEvent()
        {
            DebugFlow.Ensure

            (MemoryHelper.IsQReferenceType

            <TEntity>());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override UpdateMissionProgressEvent<TEntity> Clone()
        {
            // The copy is reserved from the pool like any new event and given this event's values,
            // its format parameters included.
            return GetEvent(ProgressOwner, CurrentValue, TargetValue, LocID, FormatParameters, IsVisible, Icon);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UpdateMissionProgressEvent<TEntity> GetEvent(Entity<TEntity> progressOwner, Real currentValue, Real targetValue, string locID, ICollection<object> formatParameters, bool isVisible, StreamableAssetDescriptor icon)
        {
            // Every field is set below, whatever the reserved instance held before.
            var ev = PoolingEvents.GetEventFromPool<UpdateMissionProgressEvent<TEntity>>
            (
                null
            );
            ev.ProgressOwner = progressOwner;
            ev.CurrentValue = currentValue;
            ev.TargetValue = targetValue;
            ev.LocID = locID;
            ev.IsVisible = isVisible;
            ev.Icon = icon;
            // The items go into the event's own collection; the caller's collection is not kept as
            // the field.
            ev.FormatParameters.SetCountAuto(formatParameters);
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Resetting the owner and clearing the parameters means a pooled instance holds no
            // entity or parameter objects until GetEvent fills it again.
            ProgressOwner = default;
            LocID = default;
            CurrentValue = Real.Zero;
            TargetValue = Real.Zero;
            IsVisible = false;
            Icon = default;

            FormatParameters.Clear();
        }
    }
    
    /// <summary>
    /// The timer event follows the same pattern, carrying only an owner, a LocID, visibility and
    /// format parameters.
    /// </summary>
    public sealed class UpdateMissionTimerEvent<TEntity> : ExternalEvent<UpdateMissionTimerEvent<TEntity>> where TEntity : EntityType
    {
        const int kExpectedNumberOfTimerFormat = 3;

        Entity<TEntity> mTimerOwner;
        string mLocID;
        bool mIsVisible;

        public readonly Collection<object> FormatParameters;


        public Entity<TEntity> TimerOwner
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mTimerOwner;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                mTimerOwner = value;
            }
        }

        public string LocID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mLocID;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                mLocID = value;
            }
        }

        public bool IsVisible
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mIsVisible;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                mIsVisible = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static UpdateMissionTimerEvent()
        {
            DebugFlow.Ensure

            (MemoryHelper.IsQReferenceType

            <TEntity>());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override UpdateMissionTimerEvent<TEntity> Clone()
        {
            // As with the progress event, this gives a pooled copy with this event's owner, LocID,
            // parameters and visibility.
            return GetEvent(TimerOwner, LocID, FormatParameters, IsVisible);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UpdateMissionTimerEvent<TEntity> GetEvent(Entity<TEntity> timerOwner, string locID, ICollection<object> formatParameters, bool isVisible)
        {
            // This passes the same null argument to the pool lookup as the progress event, and
            // every field is then set.
            var ev = PoolingEvents.GetEventFromPool<UpdateMissionTimerEvent<TEntity>>
            (
                null
            );
            ev.TimerOwner = timerOwner;
            ev.LocID = locID;
            ev.IsVisible = isVisible;
            ev.FormatParameters.SetCountAuto(formatParameters);
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Fields go back to their defaults before the instance returns to the pool, as for the
            // progress event.
            TimerOwner = default;
            LocID = default;
            IsVisible = false;

            FormatParameters.Clear();
        }
    }
}
