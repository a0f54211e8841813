/*
 * Value snapshot of an entity's movement: where it is, how it faces and moves, the ground under
 * it, its flags and group state, with IsIdle reading rest from these fields.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation;

namespace Carbon.Simulation
{
    public struct MovementState
    {
        public Vector3 Position;
        public Orientation2 Orientation;
        public Vector3 Velocity;
        public Real AngularSpeed;
        public Vector3 GroundNormal;
        public bool HasTargetToFace;
        public bool EntityMoved;
        public bool IsBraking;
        public bool IsStrafing;
        public GroupState GroupState;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MovementState(Vector3 position,
                             Orientation2 orientation,
                             Vector3 velocity,
                             Real angularSpeed,
                             Vector3 groundNormal,
                             bool hasTargetToFace,
                             bool entityMoved,
                             bool isBraking,
                             bool isStrafing,
                             GroupState groupState
                            )
        {
            Position = position;
            Orientation = orientation;
            Velocity = velocity;
            AngularSpeed = angularSpeed;
            GroundNormal = groundNormal;
            HasTargetToFace = hasTargetToFace;
            EntityMoved = entityMoved;
            IsBraking = isBraking;
            IsStrafing = isStrafing;
            GroupState = groupState;
        }

        /// <summary>
        /// Builds a state at rest: velocity and angular speed zero and every flag false, so with a
        /// GroupState other than Invalid it reads as idle.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MovementState(Vector3 position,
                             Orientation2 orientation,
                             Vector3 groundNormal,
                             GroupState groupState)
        {
            Position = position;
            Orientation = orientation;
            GroundNormal = groundNormal;
            GroupState = groupState;
            Velocity = Vector3.Zero;
            AngularSpeed = Real.Zero;
            HasTargetToFace = false;
            EntityMoved = false;
            IsBraking = false;
            IsStrafing = false;
        }

        /// <summary>
        /// Idle needs four things at once: a GroupState not equal to Invalid, zero velocity, no
        /// target to face, and EntityMoved false; AngularSpeed, IsBraking, IsStrafing and position
        /// are not read. For example a state turning in place with zero velocity still counts as
        /// idle.
        /// </summary>
        public bool IsIdle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => !GroupState.Equals(GroupState.Invalid)
                && Velocity.IsZero
                && HasTargetToFace == false
                && EntityMoved == false;
        }
    }
}
