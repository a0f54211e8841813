using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Exceptions;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// A build order for one faction: the rosters it may pick from and the rules that decide which
    /// abilities the opponent uses.
    /// </summary>
    [AttributeType]
    public sealed class AIBuildOrderAttributes : ObjectBase
    {
        [PropertyMetadata(true, "Faction", "BuildOrder", "The faction this build order applies to.")]
        public Reference<Data.FactionAttributes> Faction { [MethodImpl(MethodImplOptions.NoInlining)] get { return _faction; } [MethodImpl(MethodImplOptions.NoInlining)] set { _faction = value; } }
        private Reference<Data.FactionAttributes> _faction;

        [PropertyMetadata(true, "Army Production Priority", "BuildOrder", "")]
        public int ArmyProductionPriority { [MethodImpl(MethodImplOptions.NoInlining)] get { return _armyProductionPriority; } [MethodImpl(MethodImplOptions.NoInlining)] set { _armyProductionPriority = value; } }
        private int _armyProductionPriority;

        [PropertyMetadata(true, "Worker Production Priority", "BuildOrder", "")]
        public int WorkerProductionPriority { [MethodImpl(MethodImplOptions.NoInlining)] get { return _workerProductionPriority; } [MethodImpl(MethodImplOptions.NoInlining)] set { _workerProductionPriority = value; } }
        private int _workerProductionPriority;

        [PropertyMetadata(true, "Rosters", "BuildOrder", "The possible rosters that can be used with this build order")]
        public AIRoster[] Rosters { [MethodImpl(MethodImplOptions.NoInlining)] get { return _rosters; } [MethodImpl(MethodImplOptions.NoInlining)] set { _rosters = value; } }
        private AIRoster[] _rosters;

        [PropertyMetadata(true, "Rules", "BuildOrder", "The list of Rules that define the build order.")]
        public AIBuildRule[] Rules { [MethodImpl(MethodImplOptions.NoInlining)] get { return _rules; } [MethodImpl(MethodImplOptions.NoInlining)] set { _rules = value; } }
        private AIBuildRule[] _rules;
    }

    /// <summary>
    /// Pairs a roster with its army specification; both references are required, so an entry cannot
    /// leave either one empty.
    /// </summary>
    public sealed class AIRoster
    {
        [RequiredReference]
        [PropertyMetadata(true, "Roster", "BuildOrder", "The roster the AI commander will use (it will override any roster specified in the lobby).")]
        public Reference<Data.DefaultRosterAttributes> Roster { [MethodImpl(MethodImplOptions.NoInlining)] get { return _roster; } [MethodImpl(MethodImplOptions.NoInlining)] set { _roster = value; } }
        private Reference<Data.DefaultRosterAttributes> _roster;

        [RequiredReference]
        [PropertyMetadata(true, "Army Specification", "BuildOrder", "The army specification associated with the roster above.")]
        public Reference<AIArmySpecificationAttributes> ArmySpecification { [MethodImpl(MethodImplOptions.NoInlining)] get { return _armySpecification; } [MethodImpl(MethodImplOptions.NoInlining)] set { _armySpecification = value; } }
        private Reference<AIArmySpecificationAttributes> _armySpecification;
    }

    /// <summary>
    /// One prioritised rule: when its requirement holds, the listed abilities are candidates to
    /// run.
    /// </summary>
    public sealed class AIBuildRule
    {
        [PropertyMetadata(true, "Priority", "BuildOrder", "The priority for the build rule. If multiple build rules have the same priority, only the one with the highest priority will be considered. Highest priority starts at 0")]
        public int Priority { [MethodImpl(MethodImplOptions.NoInlining)] get { return _priority; } [MethodImpl(MethodImplOptions.NoInlining)] set { _priority = value; } }
        private int _priority;

        /// <summary>
        /// The property is named Rule but holds the requirement, and it is not marked as required,
        /// unlike Actions.
        /// </summary>
        [PropertyMetadata(true, "Requirements", "BuildOrder", "The requirements defining when the action needs to be executed.")]
        public Reference<RequirementBase> Rule { [MethodImpl(MethodImplOptions.NoInlining)] get { return _rule; } [MethodImpl(MethodImplOptions.NoInlining)] set { _rule = value; } }
        private Reference<RequirementBase> _rule;

        /// <summary>
        /// The order of the array matters, because the first valid action is the one that is
        /// executed.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Possible Actions", "BuildOrder", "The possible actions that match the associate rule and priority. The first valid one in the list will be executed. Eventually all valid ones should be executed in order.")]
        public Reference<Data.AbilityAttributes>[] Actions { [MethodImpl(MethodImplOptions.NoInlining)] get { return _actions; } [MethodImpl(MethodImplOptions.NoInlining)] set { _actions = value; } }
        private Reference<Data.AbilityAttributes>[] _actions;
    }

    /// <summary>
    /// Per-player opponent state kept in a pool, so every field must go back to its default when
    /// the object is released, or the next player that reuses it would inherit this one's build
    /// order, anchor and tier.
    /// </summary>
    public sealed class AIInfrastructureComponent : PooledComponentBase<Sim, AIInfrastructureComponent>
    {
        public AIBuildOrderAttributes BuildAttributes;
        public AIArmySpecificationAttributes ArmySpecificationsAttributes;
        public Entity<Sim> HQAnchorEntity;
        public Real BuildingAngleOffset;
        public int MaxTechTier;
        public int CurrentTechTier;

        /// <summary>
        /// Created once, with the pooled object, and never replaced, since the field is readonly;
        /// releasing empties it instead of allocating a new one.
        /// </summary>
        public readonly Collection<Entity<Sim>> EntitiesInProduction = new Collection<Entity<Sim>>(BaseSystem<Sim>.MaxEntityPoolCapacity);

        /// <summary>
        /// The entities producing for the AI (those in production).
        /// </summary>
        public Collection<Entity<Sim>> InProduction => EntitiesInProduction;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            BuildAttributes = null;
            ArmySpecificationsAttributes = null;
            // The empty handle is the "no anchor" entity value.
            HQAnchorEntity = default;
            BuildingAngleOffset = 0;
            MaxTechTier = 0;
            CurrentTechTier = 0;

            if (EntitiesInProduction.Capacity > BaseSystem<Sim>.MaxEntityPoolCapacity)
            {
                throw new BufferOverflowException("Capacity for " + GetType().Name + ".EntitiesInProduction is bigger than on spawn.");
            }
            if (EntitiesInProduction.Capacity < BaseSystem<Sim>.MaxEntityPoolCapacity)
            {
                throw new BufferUnderflowException("Capacity for " + GetType().Name + ".EntitiesInProduction is smaller than on spawn.");
            }

            // This runs only after both capacity checks pass, so a release that throws leaves the
            // earlier fields reset but the production list still holding its entries.
            EntitiesInProduction.Clear();
        }
    }
}
