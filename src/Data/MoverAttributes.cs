/*
 * Describes how an entity moves: speed, acceleration, braking, turning, strafing, group spacing
 * and idle spreading, each stored through SetField. The derived properties below are marked
 * JsonIgnore and hidden from the editor with PropertyMetadata(false). They compute from the stored
 * fields on every read, so they never go stale and are not cached.
 */
using LitJson;

using Carbon.Attributes;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class MoverAttributes : EntityBlueprintElement
    {
        private Dimensions moverType;
        private Real maximumSpeed;
        private Real accelerationTime;
        private Real brakingTime;
        private Real turningTime;
        private Real strafingRadius;
        private Real spacingBuffer;
        private Real spreadingDelay;
        private Real spreadingMaximumSpeed;
        private bool faceTargetIn2DWhenMoving;

        [PropertyMetadata(true, "Mover Type", "Movement", "Whether the mover moves in 2D or 3D")]
        public Dimensions MoverType
        {
            get => moverType;
            set => SetField(ref moverType, value);
        }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Maximum Speed", "Movement", "The maximum speed of the unit in meters per second (before buffs).")]
        public Real MaximumSpeed
        {
            get => maximumSpeed;
            set => SetField(ref maximumSpeed, value);
        }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Acceleration Time", "Movement", "How fast the unit accelerates to max speed from stopped.")]
        public Real AccelerationTime
        {
            get => accelerationTime;
            set => SetField(ref accelerationTime, value);
        }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Braking Time", "Movement", "How quickly the unit can stop from max speed.")]
        public Real BrakingTime
        {
            get => brakingTime;
            set => SetField(ref brakingTime, value);
        }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Turning Time", "Movement", "How quickly the unit can do a u-turn.")]
        public Real TurningTime
        {
            get => turningTime;
            set => SetField(ref turningTime, value);
        }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Strafing Radius", "Movement", "How far the unit is able to strafe away from its current position.")]
        public Real StrafingRadius
        {
            get => strafingRadius;
            set => SetField(ref strafingRadius, value);
        }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Spacing Buffer", "Movement", "How much space is added to this unit's shape when moving as part of a group.")]
        public Real SpacingBuffer
        {
            get => spacingBuffer;
            set => SetField(ref spacingBuffer, value);
        }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Spreading Delay", "Movement", "From the moment the entity goes to idle, how many seconds until it starts spreading from neighbor entities.")]
        public Real SpreadingDelay
        {
            get => spreadingDelay;
            set => SetField(ref spreadingDelay, value);
        }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Spreading Maximum Speed", "Movement", "The maximum speed of the unit in meters per second when spreading from idle.")]
        public Real SpreadingMaximumSpeed
        {
            get => spreadingMaximumSpeed;
            set => SetField(ref spreadingMaximumSpeed, value);
        }

        [PropertyMetadata(true, "Face move/attack target in 2D when moving", "Movement", "Whether the entity rotates to face its move/attack target in 2D (on the XZ plane) when moving. Use if it doesn't have weapons with independent turret aiming or if it doesn't orient to velocity.")]
        public bool FaceTargetIn2DWhenMoving
        {
            get => faceTargetIn2DWhenMoving;
            set => SetField(ref faceTargetIn2DWhenMoving, value);
        }

        [JsonIgnore]
        [PropertyMetadata(false, "", "", "")]
        public Real TurnRadius => (MaximumSpeed * MaximumSpeed) / Constant.GravitationalAcceleration;

        [JsonIgnore]
        [PropertyMetadata(false, "", "", "")]
        public Real MaximumTurnSpeed
        {
            get
            {
                // Only divides when turning time exceeds epsilon; with zero turning and zero
                // acceleration time the denominator would be zero.
                if (HasTurningTime)
                {
                    // Scales speed by TurningTime / (2·AccelerationTime + TurningTime), which
                    // drops below 1 once AccelerationTime is positive; speed 10, acceleration 1
                    // and turning 2 give 10·2 / 4 = 5.
                    return (MaximumSpeed * TurningTime) / (2 * AccelerationTime + TurningTime);
                }
                // With no turning time the unit turns at full speed.
                return MaximumSpeed;
            }
        }

        [JsonIgnore]
        [PropertyMetadata(false, "", "", "")]
        public bool HasTurningTime
        {
            get
            {
                // Tests against epsilon rather than zero, so tiny fixed-point values count as no
                // turning time.
                return TurningTime > Constant.Epsilon;
            }
        }

        [JsonIgnore]
        [PropertyMetadata(false, "", "", "")]
        public Real TurnAccelerationTime
        {
            get
            {
                // Half the acceleration time plus a quarter of the turning time; acceleration 2
                // and turning 4 give 1 + 1 = 2.
                return AccelerationTime / 2 + TurningTime / 4;
            }
        }

        [JsonIgnore]
        [PropertyMetadata(false, "", "", "")]
        public Real TurnBrakingTime
        {
            get
            {
                // The braking counterpart of TurnAccelerationTime; braking 6 and turning 4 give 3
                // + 1 = 4.
                return BrakingTime / 2 + TurningTime / 4;
            }
        }

        [JsonIgnore]
        [PropertyMetadata(false, "", "", "")]
        public bool HasStrafingRadius
        {
            get
            {
                // Same epsilon test as HasTurningTime, so a radius at or below epsilon counts as
                // no strafing.
                return StrafingRadius > Constant.Epsilon;
            }
        }

        public MoverAttributes()
        {
        }
    }
}
