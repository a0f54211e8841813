/*
 * Defines the attribute data for stats and the runtime updaters built from it. An aggregate stat
 * lists entries, each pointing to another stat with a weight and a combining operation. A
 * kill-count stat counts, per player, the killed entities that pass a requirement filter. Each
 * attributes type creates its updater through CreateStatUpdater, and the updater keeps the
 * attributes object it was built from.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    using Carbon.Attributes;
    using Carbon.Core;
    using Carbon.Core.Numerics.Q64;

    /// <summary>
    /// One member of an aggregate: the referenced stat, the weight multiplier applied to it, and
    /// how it combines with the other members.
    /// </summary>
    public class AggregateStatAttributesEntry
    {
        private Reference<StatAttributesBase> mStat;

        [RequiredReferenceAttribute]
        [PropertyMetadata(groupName: "Stat", displayName: "Stat", description: "The individual stat")]
        public Reference<StatAttributesBase> Stat
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mStat; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.mStat = value; }
        }

        private Real mWeight;

        [PropertyMetadata(groupName: "Stat", displayName: "Weight", description: "The weight multiplier of this stat")]
        public Real Weight
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mWeight; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.mWeight = value; }
        }

        private ModificationOperation mOperation;

        [PropertyMetadata(groupName: "Stat", displayName: "Operation", description: "How this stat is combined with the other stats in the aggregate")]
        public ModificationOperation Operation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mOperation; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.mOperation = value; }
        }
    }

    [AttributeType]
    public sealed class AggregateStatAttributes : StatAttributesBase
    {
        private AggregateStatAttributesEntry[] mStats;

        [PropertyMetadata(groupName: "Stats", displayName: "Stats", description: "The individual stats that form the aggregation")]
        public AggregateStatAttributesEntry[] Stats
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mStats; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.mStats = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AggregateStatAttributes() { }

        /// <summary>
        /// Registers this stat under its Suid and then recurses into every referenced stat, so
        /// nested aggregates bring in their whole tree. Dictionary.Add throws on a duplicate key,
        /// so a stat reached twice through the tree fails this call. A null Stats array also throws
        /// in the foreach.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override void FillStatsToInit(System.Collections.Generic.Dictionary<Suid, StatAttributesBase> statsToInit)
        {
            statsToInit.Add(this.Suid, this);

            foreach (var stat in this.mStats)
            {
                stat.Stat.QueryEntry().FillStatsToInit(statsToInit);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override StatUpdaterBase CreateStatUpdater() => new AggregateStatUpdater(this);

        /// <summary>
        /// An aggregate keeps no samples of its own: its state reads the stats it aggregates.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override IStatBuffer CreateStatBuffer() => null;

        /// <summary>
        /// The buffer argument is not used; the state is built from these attributes alone.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override StatStateBase CreateStatState(IStatBuffer buffer) => new AggregateStatState(this);
    }

    /// <summary>
    /// Per-player stat counting killed entities that pass EntityFilter; it only overrides the
    /// updater it creates.
    /// </summary>
    [AttributeType]
    public sealed class EntitiesKilledCountStatAttributes : PerPlayerStatAttributesBase
    {
        private Reference<RequirementBase> mEntityFilter;

        [PropertyMetadata(groupName: "Filter", displayName: "Entity Filter", description: "Filter to pass for a killed entity to count towards the stat")]
        public Reference<RequirementBase> EntityFilter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mEntityFilter; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.mEntityFilter = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntitiesKilledCountStatAttributes() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override StatUpdaterBase CreateStatUpdater() => new EntitiesKilledCountStatUpdater(this);
    }

    /// <summary>
    /// Runtime side of a stat. Subclasses must report dirtiness and a value. Per-player values
    /// default to default(Real), and Tick and ProduceSamples default to doing nothing, so an
    /// updater overrides only the parts it uses.
    /// </summary>
    public abstract class StatUpdaterBase : IStatRuntime
    {
        public abstract StatAttributesBase Attributes { get; }

        public abstract bool IsDirty();

        public abstract Real GetValue();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Real GetValueForPlayer(int playerSlotIndex) => default;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Tick() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void ProduceSamples() { }
    }

    /// <summary>
    /// Keeps the attributes with their concrete type for subclasses, while Attributes exposes them
    /// as the base type. The sealed override means no subclass can return a different object.
    /// </summary>
    public abstract class StatUpdaterBase<TStatAttributes> : StatUpdaterBase
        where TStatAttributes : StatAttributesBase
    {
        protected readonly TStatAttributes mAttributes;
        public sealed override StatAttributesBase Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.mAttributes;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected StatUpdaterBase(TStatAttributes attributes) => this.mAttributes = attributes;
    }
}
