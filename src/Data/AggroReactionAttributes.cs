/*
 * Holds per-blueprint settings for how an entity responds to aggression: a report range for
 * alerting friendly entities, a retreat distance for attacks it cannot answer, and a flag to skip
 * reacting to such alerts. Each property passes straight through to its backing field and reaches
 * the attribute system through its metadata.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class AggroReactionAttributes : EntityBlueprintElement
    {
        private Real _aggroReportRange;
        private Real _retreatDistance;
        private bool _ignoreReaction;

        /// <summary>
        /// ValueRange only declares zero as the lower bound. The setter stores whatever it is
        /// given, so a negative range is not rejected here.
        /// </summary>
        [ValueRange( MinValue = 0 )]
        [PropertyMetadata( serialized: true, name: "Aggro Report Range", category: "Aggro",
            shortDescription: "The range at which this entity will alert friendly entities to react to an aggression." )]
        public Real AggroReportRange
        {
            get { return _aggroReportRange; }
            set { _aggroReportRange = value; }
        }

        /// <summary>
        /// The same holds here: the zero minimum is metadata only, and the setter performs no
        /// check.
        /// </summary>
        [ValueRange( MinValue = 0 )]
        [PropertyMetadata( serialized: true, name: "Retreat Distance", category: "Aggro",
            shortDescription: "How far will units try and retreat from an aggression they cannot return (invalid target, FOW, etc)." )]
        public Real RetreatDistance
        {
            get { return _retreatDistance; }
            set { _retreatDistance = value; }
        }

        [PropertyMetadata( serialized: true, name: "Ignore Reaction", category: "Aggro",
            shortDescription: "Defines if an entity should react to the allert of a friendly entity being attacked or not" )]
        public bool IgnoreReaction
        {
            get { return _ignoreReaction; }
            set { _ignoreReaction = value; }
        }
    }
}
