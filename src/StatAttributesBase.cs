/*
 * Base for stat definitions. It provides editor-visible properties for rounding and UI display,
 * plus abstract factories through which each concrete stat supplies its updater, buffer and state.
 * FillStatsToInit records the stat under its own Suid, so a caller can gather every stat to
 * initialise into one dictionary.
 */
namespace Carbon.Simulation
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    using Carbon.Attributes;
    using Carbon.Core;
    using Carbon.Core.NetworkSchema;

    public abstract class StatAttributesBase : ObjectBase
    {
        [PropertyMetadata(true, "Round Value", "Filter",
            "Whether or not to round the value to a whole number")]
        public bool RoundValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [PropertyMetadata(true, "Stat UI ID", "UI",
            "The id of the stat used for ui elements to display this stat")]
        public string StatUIID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [PropertyMetadata(true, "Stat UI Name", "UI",
            "Display name of the stat")]
        public string StatName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public abstract StatUpdaterBase CreateStatUpdater();

        public abstract IStatBuffer CreateStatBuffer();

        /// <summary>
        /// Takes an IStatBuffer, so a buffer has to exist before a state can be made.
        /// </summary>
        public abstract StatStateBase CreateStatState(IStatBuffer buffer);

        /// <summary>
        /// A stat needs its own updater; an aggregate adds the stats it combines as well. A stat
        /// tracked directly and also inside an aggregate is kept once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void FillStatsToInit(Dictionary<Suid, StatAttributesBase> statsToInit)
        {
            // Uses indexer assignment rather than Add, so a Suid reached twice overwrites its
            // entry instead of throwing.
            statsToInit[this.Suid] = this;
        }
    }
}
