using System.Runtime.CompilerServices;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// One report entry per monitored resource type, built from the attributes during
    /// initialization.
    /// </summary>
    public sealed class ResourceReporter : ReporterWithAttributes<ResourceReporter, ResourceReporterAttributes>
    {
        /// <summary>
        ///     A collection with information about the different report infos, one for each resource type.
        /// </summary>
        public readonly ResourceInfoCollection Resources = new ResourceInfoCollection();

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnInitialize()
        {
            // A resource type listed twice in Tags would add two items with the same
            // key to the keyed collection.
            foreach (var resourceType in this.Attributes.Tags)
            {
                this.Resources.Add(new ResourceReportInfo
                {
                    Resource = resourceType.Target,
                    ResourcePoints = new Carbon.Core.Collections.Collection<Carbon.Core.Entities.Entity<Sim>>(),
                    EmptyResourcePoints = new Carbon.Core.Collections.Collection<Carbon.Core.Entities.Entity<Sim>>(),
                    ResourcesPerCommander = new System.Collections.Generic.Dictionary<Carbon.Core.Entities.Entity<Sim>, Carbon.Core.Collections.Collection<Carbon.Core.Entities.Entity<Sim>>>()
                });
            }
        }
    }
}
