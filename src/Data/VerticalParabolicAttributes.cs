using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;
using System.Diagnostics;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Progress values on this element run from 0 to 1 along the parabola, and turning happens
    /// between StartTurnProgress and EndTrunProgress. For example, with start 0.3 and end 0.7, the
    /// aircraft holds its orientation until 0.3 and has fully turned by 0.7.
    /// </summary>
    [AttributeType(AssetBundle = BundleDatabase.Gameplay, OverridesAreNotAllowed = true)]
    public sealed class VerticalParabolicAttributes : EntityBlueprintElement
    {
        /// <summary>
        /// This is to have the maximum apex for a parabola.
        /// The apex is the max height at which the parabola reaches.
        /// </summary>
        [ValueRange( MinValue = 0 )]
        [PropertyMetadata( true, "Maximum Vertical Parabolic Height", "Parabolic", "Ensures that the parabolic peak height of the entity (relative to its starting height) is never below this value." )]
        public Real MaximumHeight { get; set; }

        /// <summary>
        /// The progress point at which the aircraft has turned the exact 180 degrees.
        /// Up to this value, the aircraft will lerp from its initial orientation, towards the target orientation.
        /// </summary>
        [ValueRange( MinValue = 0, MaxValue = 1 )]
        [PropertyMetadata( true, "End Trun Progress", "Parabolic", "Use progress can more smoth to lerp" )]
        public Real EndTrunProgress { get; set; }

        /// <summary>
        /// This value will define at what point in the parabola do we want the aircraft to start turning towards the target.
        /// </summary>
        [ValueRange( MinValue = 0, MaxValue = 1 )]
        [PropertyMetadata( true, "Start Turn Process", "Parabolic", "Use progress can more smoth to lerp." )]
        public Real StartTurnProgress { get; set; }

        /// <summary>
        /// This is the Starting Orientation which the aircraft aligns itself toward.
        /// </summary>
        [PropertyMetadata( true, "Start Orientation", "Parabolic", "Ensures that the parabolic peak height of the entity (relative to its starting height) is never below this value." )]
        public Vector3 StartOrientation { get; set; }

        /// <summary>
        /// This value is used to define how the aircraft should lerp its velocity vector towards the target.
        /// </summary>
        [PropertyMetadata( true, "Turn Velocity Lerp", "Parabolic", "Use progress can more smoth to lerp." )]
        public Real TurnVelocityLerp { get; set; }

        /// <summary>
        /// This value is used to define how the aircraft should lerp its movement vector towards the target.
        /// </summary>
        [PropertyMetadata( true, "Turn Movement Lerp", "Parabolic", "Use progress can more smoth to lerp." )]
        public Real TurnMovementLerp { get; set; }
    }
}
