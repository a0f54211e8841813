/*
 * A pooled external event describing a change to one objective of an owner entity, with a flags
 * field saying which of its values are meaningful. Each public GetEvent overload sets the owner,
 * key and parent key plus one kind of value and its flag; the last overload sets every value and
 * takes the flags as an int. Each one reuses an instance from GetEventFromPool when available and
 * allocates otherwise. Listeners test the flags with HasChanged, and OnEventReleased clears every
 * field so the pooled-instance check holds on reuse.
 */
using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Utility;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class UpdateObjectiveEvent<TEntity> : ExternalEvent<UpdateObjectiveEvent<TEntity>> where TEntity : EntityType
    {
        /// <summary>
        /// Bit flags. Full is a bit of its own (1), not the union of the others, so an event
        /// carrying only Full reports false for each specific field in HasChanged.
        /// </summary>
        [Flags]
        public enum UpdateFields
        {
            Full = 1,
            Status = 2,
            Visible = 4,
            Optional = 8,
            Localization = 0x10,
            Icon = 0x20
        }

        private const int kExpectedNumberOfObjectiveFormat = 3;

        /// <summary>
        /// Zero means unset; the pooled single-value overloads require a pooled instance to come
        /// back with zero here.
        /// </summary>
        private UpdateFields mUpdatedFields;

        private Entity<TEntity> mObjectiveOwner;

        private string mObjectiveKey;

        private string mObjectiveParentKey;

        private ObjectiveStatus mCurrentStatus;

        private bool mIsVisible;

        private bool mIsOptional;

        private string mLocID;

        /// <summary>
        /// Reset to a newly constructed descriptor on release, not left as the last icon.
        /// </summary>
        private StreamableAssetDescriptor mIcon;

        public UpdateFields UpdatedFields
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.mUpdatedFields;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this.mUpdatedFields = value;
            }
        }

        public Entity<TEntity> ObjectiveOwner
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.mObjectiveOwner;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this.mObjectiveOwner = value;
            }
        }

        public string ObjectiveKey
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.mObjectiveKey;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this.mObjectiveKey = value;
            }
        }

        public string ObjectiveParentKey
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.mObjectiveParentKey;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this.mObjectiveParentKey = value;
            }
        }

        public ObjectiveStatus CurrentStatus
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.mCurrentStatus;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this.mCurrentStatus = value;
            }
        }

        public bool IsVisible
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.mIsVisible;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this.mIsVisible = value;
            }
        }

        public bool IsOptional
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mIsOptional;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                mIsOptional = value;
            }
        }

        public string LocID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.mLocID;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this.mLocID = value;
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
        /// One collection per instance, kept across pool reuse: every fill path appends with
        /// AddRange, so each relies on OnEventReleased having cleared it.
        /// </summary>
        public readonly Collection<object> FormatParameters = new Collection<object>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override UpdateObjectiveEvent<TEntity> Clone()
        {
            UpdateObjectiveEvent<TEntity> result;
            // A pooled instance is used when one is available; otherwise a new one is created.
            if (GetEventFromPool(out var obj))
            {
                result = obj;
            }
            else
            {
                result = new UpdateObjectiveEvent<TEntity>();
            }
            result.mUpdatedFields = UpdatedFields;
            result.mObjectiveOwner = ObjectiveOwner;
            result.mObjectiveKey = ObjectiveKey;
            result.mObjectiveParentKey = ObjectiveParentKey;
            result.mCurrentStatus = CurrentStatus;
            result.mIsVisible = IsVisible;
            result.mIsOptional = IsOptional;
            result.mLocID = LocID;
            result.mIcon = Icon;
            // The clone gets its own collection holding the same argument objects.
            result.FormatParameters.AddRange(FormatParameters);
            return result;
        }

        /// <summary>
        /// Sets only the flags and identity; the values behind those flags keep their reset
        /// defaults unless set afterwards, e.g. through the private setters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static UpdateObjectiveEvent<TEntity> GetEvent(Entity<TEntity> owner, string key, string parentKey, UpdateFields updateFlags)
        {
            UpdateObjectiveEvent<TEntity> result;
            if (GetEventFromPool(out UpdateObjectiveEvent<TEntity> obj))
            {
                // A pooled instance with non-zero flags was never reset by OnEventReleased, so
                // reuse fails here instead of mixing two updates.
                Precondition.CheckWithArg(obj.UpdatedFields == 0, "Trying to get a {0} event from the event pool, but that event is already initialized: unreleased event, or event has not been released correctly", obj.GetType());
                obj.UpdatedFields = updateFlags;
                obj.ObjectiveOwner = owner;
                obj.ObjectiveKey = key;
                obj.ObjectiveParentKey = parentKey;
                result = obj;
            }
            else
            {
                // A new instance needs no check, since its fields start at their defaults.
                UpdateObjectiveEvent<TEntity> updateObjectiveEvent = new UpdateObjectiveEvent<TEntity>();
                updateObjectiveEvent.mUpdatedFields = updateFlags;
                updateObjectiveEvent.mObjectiveOwner = owner;
                updateObjectiveEvent.mObjectiveKey = key;
                updateObjectiveEvent.mObjectiveParentKey = parentKey;
                result = updateObjectiveEvent;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UpdateObjectiveEvent<TEntity> GetEvent(Entity<TEntity> owner, string key, string parentKey, bool isVisible)
        {
            UpdateObjectiveEvent<TEntity> result;
            if (GetEventFromPool(out UpdateObjectiveEvent<TEntity> obj))
            {
                Precondition.CheckWithArg(obj.UpdatedFields == 0, "Trying to get a {0} event from the event pool, but that event is already initialized: unreleased event, or event has not been released correctly", obj.GetType());
                // Flags Visible only (4); HasChanged(Visible) is true whether the new visibility
                // is true or false.
                obj.UpdatedFields = UpdateFields.Visible;
                obj.ObjectiveOwner = owner;
                obj.ObjectiveKey = key;
                obj.ObjectiveParentKey = parentKey;
                obj.IsVisible = isVisible;
                result = obj;
            }
            else
            {
                UpdateObjectiveEvent<TEntity> updateObjectiveEvent = new UpdateObjectiveEvent<TEntity>();
                updateObjectiveEvent.mUpdatedFields = UpdateFields.Visible;
                updateObjectiveEvent.mObjectiveOwner = owner;
                updateObjectiveEvent.mObjectiveKey = key;
                updateObjectiveEvent.mObjectiveParentKey = parentKey;
                updateObjectiveEvent.mIsVisible = isVisible;
                result = updateObjectiveEvent;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UpdateObjectiveEvent<TEntity> GetEvent(Entity<TEntity> owner, string key, string parentKey, StreamableAssetDescriptor icon)
        {
            UpdateObjectiveEvent<TEntity> result;
            if (GetEventFromPool(out UpdateObjectiveEvent<TEntity> obj))
            {
                Precondition.CheckWithArg(obj.UpdatedFields == 0, "Trying to get a {0} event from the event pool, but that event is already initialized: unreleased event, or event has not been released correctly", obj.GetType());
                // Flags Icon only (0x20); the other values keep their reset defaults.
                obj.UpdatedFields = UpdateFields.Icon;
                obj.ObjectiveOwner = owner;
                obj.ObjectiveKey = key;
                obj.ObjectiveParentKey = parentKey;
                obj.Icon = icon;
                result = obj;
            }
            else
            {
                UpdateObjectiveEvent<TEntity> updateObjectiveEvent = new UpdateObjectiveEvent<TEntity>();
                updateObjectiveEvent.mUpdatedFields = UpdateFields.Icon;
                updateObjectiveEvent.mObjectiveOwner = owner;
                updateObjectiveEvent.mObjectiveKey = key;
                updateObjectiveEvent.mObjectiveParentKey = parentKey;
                updateObjectiveEvent.mIcon = icon;
                result = updateObjectiveEvent;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UpdateObjectiveEvent<TEntity> GetEvent(Entity<TEntity> owner, string key, string parentKey, ObjectiveStatus currentStatus)
        {
            UpdateObjectiveEvent<TEntity> result;
            if (GetEventFromPool(out UpdateObjectiveEvent<TEntity> obj))
            {
                Precondition.CheckWithArg(obj.UpdatedFields == 0, "Trying to get a {0} event from the event pool, but that event is already initialized: unreleased event, or event has not been released correctly", obj.GetType());
                // Flags Status only (2), e.g. a completed status arrives with IsVisible still
                // false and not flagged.
                obj.UpdatedFields = UpdateFields.Status;
                obj.ObjectiveOwner = owner;
                obj.ObjectiveKey = key;
                obj.ObjectiveParentKey = parentKey;
                obj.CurrentStatus = currentStatus;
                result = obj;
            }
            else
            {
                UpdateObjectiveEvent<TEntity> updateObjectiveEvent = new UpdateObjectiveEvent<TEntity>();
                updateObjectiveEvent.mUpdatedFields = UpdateFields.Status;
                updateObjectiveEvent.mObjectiveOwner = owner;
                updateObjectiveEvent.mObjectiveKey = key;
                updateObjectiveEvent.mObjectiveParentKey = parentKey;
                updateObjectiveEvent.mCurrentStatus = currentStatus;
                result = updateObjectiveEvent;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UpdateObjectiveEvent<TEntity> GetEvent(Entity<TEntity> owner, string key, string parentKey, string locID, ICollection<object> formatParameters)
        {
            // A localization update needs exactly three format arguments; e.g. a collection of two
            // fails here, before any instance is taken.
            Precondition.CheckWithArg(formatParameters.Count == 3, "Invalid number of format parameters. Objective will only update if we have 3 format parameters: currentValue, targetValue, status. Objective Key: {0}.", key);
            UpdateObjectiveEvent<TEntity> result;
            if (GetEventFromPool(out UpdateObjectiveEvent<TEntity> obj))
            {
                // In the pooled branch the arguments are appended before the reset check, so a
                // stale instance fails with them already added.
                obj.FormatParameters.AddRange(formatParameters);
                Precondition.CheckWithArg(obj.UpdatedFields == 0, "Trying to get a {0} event from the event pool, but that event is already initialized: unreleased event, or event has not been released correctly", obj.GetType());
                obj.UpdatedFields = UpdateFields.Localization;
                obj.ObjectiveOwner = owner;
                obj.ObjectiveKey = key;
                obj.ObjectiveParentKey = parentKey;
                obj.LocID = locID;
                result = obj;
            }
            else
            {
                UpdateObjectiveEvent<TEntity> updateObjectiveEvent = new UpdateObjectiveEvent<TEntity>();
                updateObjectiveEvent.FormatParameters.AddRange(formatParameters);
                updateObjectiveEvent.mUpdatedFields = UpdateFields.Localization;
                updateObjectiveEvent.mObjectiveOwner = owner;
                updateObjectiveEvent.mObjectiveKey = key;
                updateObjectiveEvent.mObjectiveParentKey = parentKey;
                updateObjectiveEvent.mLocID = locID;
                result = updateObjectiveEvent;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UpdateObjectiveEvent<TEntity> GetEvent(Entity<TEntity> owner, int updateField, string key, string parentKey, ObjectiveStatus currentStatus, bool isVisible, bool isOptional, string locID, StreamableAssetDescriptor icon, ICollection<object> formatParameters)
        {
            UpdateObjectiveEvent<TEntity> result;
            if (GetEventFromPool(out UpdateObjectiveEvent<TEntity> obj))
            {
                // The int is taken as raw flags, e.g. 6 means Status | Visible. Unlike the other
                // overloads, this one checks neither the pooled instance nor the number of format
                // arguments.
                obj.UpdatedFields = (UpdateFields)updateField;
                obj.ObjectiveOwner = owner;
                obj.ObjectiveKey = key;
                obj.ObjectiveParentKey = parentKey;
                obj.CurrentStatus = currentStatus;
                obj.IsVisible = isVisible;
                obj.IsOptional = isOptional;
                obj.LocID = locID;
                obj.Icon = icon;
                obj.FormatParameters.AddRange(formatParameters);
                result = obj;
            }
            else
            {
                UpdateObjectiveEvent<TEntity> updateObjectiveEvent = new UpdateObjectiveEvent<TEntity>();
                updateObjectiveEvent.FormatParameters.AddRange(formatParameters);
                updateObjectiveEvent.mUpdatedFields = ((UpdateFields)updateField);
                updateObjectiveEvent.mObjectiveOwner = owner;
                updateObjectiveEvent.mObjectiveKey = key;
                updateObjectiveEvent.mObjectiveParentKey = parentKey;
                updateObjectiveEvent.mCurrentStatus = currentStatus;
                updateObjectiveEvent.mIsVisible = isVisible;
                updateObjectiveEvent.mIsOptional = isOptional;
                updateObjectiveEvent.mLocID = locID;
                updateObjectiveEvent.mIcon = icon;
                result = updateObjectiveEvent;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasChanged(UpdateFields flag)
        {
            Precondition.CheckWithArg(flag != UpdateFields.Full, "Trying to check for changes in an {0}, but cannot check if its {1}. Check for a specific field instead.", "UpdateObjectiveEvent", UpdateFields.Full);
            // Every bit of the argument must be set, e.g. with flags 6, Status (2) gives true,
            // while Status | Icon (0x22) gives 6 & 0x22 = 2, which is false.
            return (UpdatedFields & flag) == flag;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetStatus(ObjectiveStatus status)
        {
            CurrentStatus = status;
            // Each private setter stores its value and adds its bit to the flags already set, so
            // several can stack on one event, e.g. Status then Icon gives 0x22.
            UpdatedFields |= UpdateFields.Status;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetVisible(bool visible)
        {
            IsVisible = visible;
            UpdatedFields |= UpdateFields.Visible;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetOptional(bool optional)
        {
            IsOptional = optional;
            UpdatedFields |= UpdateFields.Optional;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetMessage(string locID, ICollection<object> formatParameters)
        {
            LocID = locID;
            UpdatedFields |= UpdateFields.Localization;
            FormatParameters.AddRange(formatParameters);
            // Checked after appending, so the total must be exactly three; a second call on the
            // same event would leave six and fail.
            Precondition.CheckWithArg(FormatParameters.Count == 3, "Invalid number of format parameters. Objective will only update if we have 3 format parameters: currentValue, targetValue, status. Objective Key: {0}.", LocID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetIcon(StreamableAssetDescriptor icon)
        {
            Icon = icon;
            UpdatedFields |= UpdateFields.Icon;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Zero flags are what the pooled GetEvent overloads check for, so this reset must
            // cover every field, including the cleared argument collection.
            UpdatedFields = 0;
            ObjectiveOwner = Entity<TEntity>.None;
            ObjectiveKey = null;
            ObjectiveParentKey = null;
            CurrentStatus = ObjectiveStatus.Inactive;
            IsVisible = false;
            IsOptional = false;
            LocID = null;
            Icon = new StreamableAssetDescriptor();
            FormatParameters.Clear();
        }
    }
}
