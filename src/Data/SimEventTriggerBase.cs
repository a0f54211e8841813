/*
 * Base for triggers that pair an enum-typed event identifier with an action provider to run when
 * that event fires. EventID and EventIDInt are kept together: the enum setter records the raw
 * integer alongside a range-checked enum, and the integer setter only checks that both still
 * agree, resetting them to the unset state when they do not. Subclasses choose the enum type.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility;
using LitJson;

namespace Carbon.Simulation.Data
{
    public abstract class SimEventTriggerBase<TEventID> : IEventTrigger<TEventID>
        where TEventID : struct, IConvertible, IFormattable, IComparable
    {
        /// <summary>
        /// MaxValue together with -1 below is the unset state both setters fall back to.
        /// </summary>
        private TEventID __eventID = EnumConstants<TEventID>.MaxValue;

        private int __eventIDInt = -1;

        private Reference<ActionProviderBase> __triggeredAction;

        /// <summary>
        /// EventID that triggers this action.
        /// </summary>
        [PropertyMetadata(true, "Event ID", "Event", "The event to trigger off of")]
        public virtual TEventID EventID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __eventID;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                var intValue = System.Convert.ToInt32(value);
                // Out-of-range integers fall back to MaxValue: with ValueCount 5, a value whose
                // integer is 7 stores MaxValue here, while the next line still records 7.
                __eventID = (intValue >= 0 && intValue < EnumConstants<TEventID>.ValueCount) ? value : EnumConstants<TEventID>.MaxValue;
                __eventIDInt = intValue;
            }
        }
        [DirectCopyOnMigration]
        [JsonIgnore(JsonIgnore.Ignore)]
        [PropertyMetadata(false)]
        public int EventIDInt
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __eventIDInt;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The incoming value is never stored; it is only compared with the integer of the
                // current EventID, and a mismatch resets both fields to the unset state.
                if (System.Convert.ToInt32(__eventID.UnityToSystemEnum()) != value)
                {
                    __eventID = EnumConstants<TEventID>.MaxValue;
                    __eventIDInt = -1;
                }
            }
        }

        /// <summary>
        /// Action that will run on every entity when this action is triggered.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Triggered Action", "Triggered Behaviour", "The action to trigger")]
        public Reference<ActionProviderBase> TriggeredAction
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __triggeredAction;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __triggeredAction = value;
        }
    }
}
