using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using JetBrains.Annotations;

namespace Carbon.Simulation
{
    /// <summary>
    /// Default implementation of the teleport entity to target action.
    /// </summary>
    [AttributeType]
    public class TeleportEntityToTargetActionProvider : ActionProviderBase
    {
        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            // Each new action reads this provider's settings; the target finder may still be null
            // if none was set.
            return new TeleportEntityToTargetAction(this);
        }

        /// <summary>
        /// Tells what entity the action teleports to the target.
        /// </summary>
        [PropertyMetadata(true,
                          "Entity To Teleport",
                          "Target Selection",
                          "Selects the entity to teleport.")]
        [RestrictedEnumView(RestrictedEnumViewAttribute.RestrictionType.Blacklist, typeof(ActionEntitySelection), ActionEntitySelection.Initiator)]
        public ActionEntitySelection EntityToTeleport
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Initiator is blocked in the editor view, but the default value is the enum's
                // zero value, which this code does not name.
                return entityToTeleport;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                entityToTeleport = value;
            }
        }

        /// <summary>
        /// How far the companion entity can diverge from its teleportation destination.
        /// </summary>
        [Carbon.Attributes.ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Max Placement Radius", "Teleport", "How far the companion can diverge from the teleport destination")]
        public Real MaxPlacementRadius
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The editor keeps the radius at or above zero; zero, the default, allows no drift
                // from the destination.
                return maxPlacementRadius;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                maxPlacementRadius = value;
            }
        }

        /// <summary>
        /// Defines the target finder used to acquire entities for teleportation.
        /// </summary>
        [PropertyMetadata(true, "Target Finder", "Target Finder", "How the action finds entities to teleport")]
        public Reference<TargetFinderAttributesBase> TargetFinder
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return targetFinder;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                targetFinder = value;
            }
        }

        #region Member Variables

        /// <inheritdoc cref="EntityToTeleport"/>
        private ActionEntitySelection entityToTeleport;

        /// <inheritdoc cref="MaxPlacementRadius"/>
        private Real maxPlacementRadius = Real.Zero;

        /// <inheritdoc cref="TargetFinder"/>
        private Reference<TargetFinderAttributesBase> targetFinder = null;
        #endregion
    }
}
