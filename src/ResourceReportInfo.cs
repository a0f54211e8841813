using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Carbon.Core.Collections;

namespace Carbon.Simulation
{
    /// <summary>
    /// State for one resource type. The collections start out null here and are not created by this
    /// class.
    /// </summary>
    public sealed class ResourceReportInfo
    {
        /// <summary>
        /// This is the key used by ResourceInfoCollection, so it should not change while the item
        /// is stored.
        /// </summary>
        private Tag mResource;
        private Collection<Entity<Sim>> mResourcePoints;
        private Collection<Entity<Sim>> mEmptyResourcePoints;
        /// <summary>
        /// Maps each commander entity to the entities of this resource type that it holds, keyed by
        /// entity reference.
        /// </summary>
        private System.Collections.Generic.Dictionary<Entity<Sim>, Collection<Entity<Sim>>> mResourcesPerCommander;

        /// <summary>
        ///     The resource type.
        /// </summary>
        public Tag Resource
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.mResource;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.mResource = value;
        }

        /// <summary>
        ///     The collection of resource points allocated for this resource type.
        /// </summary>
        public Collection<Entity<Sim>> ResourcePoints
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.mResourcePoints;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.mResourcePoints = value;
        }

        /// <summary>
        ///     The collection of empty resource points for this resource type.
        /// </summary>
        public Collection<Entity<Sim>> EmptyResourcePoints
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.mEmptyResourcePoints;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.mEmptyResourcePoints = value;
        }

        /// <summary>
        ///     Dictionary of all the commanders and the resources of this type they currently hold.
        /// </summary>
        public System.Collections.Generic.Dictionary<Entity<Sim>, Collection<Entity<Sim>>> ResourcesPerCommander
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.mResourcesPerCommander;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.mResourcesPerCommander = value;
        }
    }
}
