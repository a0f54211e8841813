/*
 * Configures an action that spawns a projectile entity. It holds a required blueprint reference, a
 * required targeting-attributes reference, and a flag for whether the action finishes at spawn or
 * waits for the projectile to die. The provider itself holds only settings. CreateAction builds
 * the runtime action and passes this instance, so the action reads these properties from the
 * provider.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data.Journal;
using System;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class CreateProjectileActionProvider : ActionProviderBase
    {
        private Reference<EntityBlueprint> _projectileBlueprint;
        private Reference<TargetingAttributes> _targetingAttributes;
        private bool _completeWhenProjectileDies;
        
        public CreateProjectileActionProvider()
            : base()
        {

        }

        /// <summary>
        /// Marked as a required reference, so the blueprint is expected to be assigned. The setter
        /// itself accepts any value.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Projectile Blueprint", "Action Settings", "The blueprint to use when spawning a projectile entity.")]
        public Reference<EntityBlueprint> ProjectileBlueprint
        {
            get => _projectileBlueprint;
            set => _projectileBlueprint = value;
        }

        [RequiredReference]
        [PropertyMetadata(true, "Projectile Targeting Attributes", "Action Settings", "The TargetingAttributes used to configure the projectile's targeting component")]
        public Reference<TargetingAttributes> ProjectileTargetingAttributes
        {
            get => _targetingAttributes;
            set => _targetingAttributes = value;
        }

        /// <summary>
        /// When false, the action is meant to complete as soon as the projectile is spawned.
        /// </summary>
        [PropertyMetadata(true, "Complete When Projectile Dies", "Action Settings", "Determines if the action completes when the projectile detonates, or when the projectile is first spawned.")]
        public bool CompleteWhenProjectileDies
        {
            get => _completeWhenProjectileDies;
            set => _completeWhenProjectileDies = value;
        }

        /// <summary>
        /// Each call returns a new action that holds a reference to this provider rather than
        /// copies of its settings.
        /// </summary>
        protected override ActionBase CreateAction()
        {
            return new CreateProjectileAction(this);
        }
    }
}
