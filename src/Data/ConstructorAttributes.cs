/*
 * Blueprint data for an entity that builds others: how fast it builds relative to the production
 * time, how close it must get first, and a derived flag for whether a reach limit applies.
 */
using System.Diagnostics.CodeAnalysis;

using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;

using LitJson;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class ConstructorAttributes : EntityBlueprintElement
    {
     
        #region Properties

        [PropertyMetadata(true, "Construction Rate", "Entity Construction", "A multiplier on the construction speed of this constructor. 1 is the rate specified by the production time, 2 would build twice as fast, 0.5 would build half as fast. Etc.")]
        [ValueRange(MinValue = 0)]
        public Real ConstructionRate { get; set; }

        [PropertyMetadata(true, "Reach Distance", "Entity Construction", "How close the constructor must be to start the construction")]
        [ValueRange(MinValue = 0)]
        public Real ReachDistance { get; set; }

        /// <summary>
        /// Computed from ReachDistance and kept out of JSON both ways, so it is never stored; a
        /// ReachDistance of 0 gives false and 2.5 gives true.
        /// </summary>
        [PropertyMetadata(false, "", "", "")]
        [JsonIgnore(JsonIgnore.IgnoreFlags.ReadAndWrite)] // Derived property
        public bool GetInRange => ReachDistance > 0;
        #endregion Properties
    }
}
