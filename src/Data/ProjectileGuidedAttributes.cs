/*
 * Holds settings for guided projectiles. Currently that is one Real value giving the minimum
 * height the projectile should keep above the ground.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation.Data
{
    public sealed class ProjectileGuidedAttributes
    {
        /// <summary>
        /// Unlike other numeric settings, it declares no ValueRange attribute, so no bound is
        /// stated for it.
        /// </summary>
        private Real _groundClearance;
        
        [PropertyMetadata(true, "Ground Clearance", "Guided", "The minimum distance the projectile should stay above the ground.")]
        public Real GroundClearance
        {
            get => _groundClearance;
            set => _groundClearance = value;
        }
    }
}
