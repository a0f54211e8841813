using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;
using Q64 = Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public static class ProjectileCreator
    {
        /// <summary>
        /// Creates a projectile entity with its initial blueprint with trajectory data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Entity<Sim> CreateProjectileEntity(EntityProcess<Sim, SimCreationPayload> entityProcess, ProjectileCreationPayload projectileCreationPayload, Q64.Random randomGenerator, ScopeBasedProfiler<SimProfilerCategory> profiler)
        {
            // Aim is resolved before the entity exists so the same scattered target feeds both the
            // initial orientation and the trajectory.
            Target<Sim> projectileTarget = DetermineInitialAimAtTarget(projectileCreationPayload.LaunchingEntity, projectileCreationPayload.LaunchingTargetingAttributes.ProjectileAttributes, projectileCreationPayload.TargetAtLaunch, projectileCreationPayload.ProjectileScatterRadius, randomGenerator);
            Q64.Vector3 aimAtPosition = projectileTarget.Position;

            SimCreationPayload projectileCreationData = SimCreator.CreateSimCreationPayload(projectileCreationPayload.ProjectileBlueprint, projectileAssociatedOverride: null, profiler);

            projectileCreationData.InitialPosition = projectileCreationPayload.LaunchingPosition;

            // Only the last spawn entry that uses the launching entity's position is kept; each
            // matching entry overwrites both offset and initial position.
            Q64.Vector3 spawnPositionOffset = Q64.Vector3Zero;

            foreach (ProjectileSpawnAttributes projectileSpawnAttribute in projectileCreationPayload.LaunchingTargetingAttributes.ProjectileAttributes.ProjectileSpawns)
            {
                if (!projectileSpawnAttribute.UseLaunchingEntityPositionForSpawn)
                    continue;

                Q64.Vector3 offsetPosition = projectileSpawnAttribute.PositionOffset;
                spawnPositionOffset = projectileSpawnAttribute.PositionOffset;

                // The offset is rotated by the launcher's orientation unless the spawn is flagged
                // as world oriented. The result replaces the launch position rather than adding to
                // it.
                projectileCreationData.InitialPosition = QuaternionExt.TransformQuaternion(projectileSpawnAttribute.WorldOrientationBlueprintFlag ? Q64.QuaternionIdentity : projectileCreationPayload.LaunchingEntity.Orientation.Current.Value, ref offsetPosition);
            }
            
            // Orientation is derived from the final spawn position, so it has to come after the
            // spawn loop.
            projectileCreationData.InitialOrientation = OrientationComponent.CalculateOrientationFromVector(aimAtPosition - projectileCreationData.InitialPosition);
            // Runs once the entity and its components exist; the captured aim target and spawn
            // offset are fixed at this point.
            projectileCreationData.OnCreationProcess = new Action<Entity<Sim>, Sim>((projectileEntity, simulation) =>
            {
                ProjectileComponent projectile = projectileEntity.GetComponent<ProjectileComponent>();

                projectile.LaunchingEntity = projectileCreationPayload.LaunchingEntity;
                projectile.WeaponProxy = projectileCreationPayload.WeaponProxy;
                projectile.LaunchingCommander = projectileCreationPayload.LaunchingCommander;
                projectile.Target = projectileTarget;
                
                TrajectoryAttributes trajectoryAttributes = projectileCreationPayload.LaunchingTargetingAttributes.ProjectileAttributes.TrajectoryAttributes;

                // With no trajectory attributes the projectile gets no trajectory and is expected
                // to be idle.
                if (!trajectoryAttributes)
                {
                    DebugExt.Assert(projectileEntity.IsIdle, $"Projectile will not fly into target, despite having a raw and unsolved trajectory Entity <{projectileEntity}> <{projectile.WeaponProxy}>");
                }
                else
                {
                    projectile.Trajectory = trajectoryAttributes.CreateRaw3DTrajectory(
                                            projectileCreationData.InitialPosition,
                                            aimAtPosition,
                                            projectileCreationPayload.LaunchingEntity.Orientation.Current.Value,
                                            projectileCreationPayload.LaunchingTargetingAttributes.BurstLockOn,
                                            simulation.CurrentFrame);

                    // Parenting to the launcher only happens when the launching entity is still
                    // valid.
                    if (projectileCreationPayload.LaunchingEntity)
                    {
                        TransformComponent transformComponent = projectileEntity.GetComponent<TransformComponent>();

                        // The offset is re-rotated by the launcher's current orientation so the
                        // projectile rides the launcher from the spawn point.
                        transformComponent.Offset = new Transform(QuaternionExt.TransformQuaternion(projectileCreationPayload.LaunchingEntity.Orientation.Current.Value, spawnPositionOffset), Q64.QuaternionIdentity);
                        transformComponent.Parent = projectileCreationPayload.LaunchingEntity;

                        // The forwarded velocity component is always added when parented; it is
                        // zero unless the attributes ask for the launcher's velocity.
                        projectileEntity.AddComponent<ProjectileForwardedOwnerVelocityComponent>().Value = !projectile.Attributes.AppliesLaunchingEntityVelocity ? Q64.Vector3Zero : projectileCreationPayload.WeaponProxy.LaunchingEntityForwardedVelocity.Value;
                    }
                }
            });

            return entityProcess.Create(projectileCreationData);
        }

        /// <summary>
        /// Returns the target unchanged when aim is position based, when the radius is about zero,
        /// when the entity has no RadiusComponent, or when the target sits away from the entity and
        /// the entity's radius is at least the scatter radius. Otherwise the target is shifted by a
        /// random point in the scatter circle.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Target<Sim> DetermineInitialAimAtTarget(Entity<Sim> projectileEntity, ProjectileAttributes projectileAttributes, Target<Sim> initialTarget, Real projectileScatterRadius, Q64.Random randomGenerator)
        {
            if (projectileAttributes.IdealTargetContacted == IdealTargetContactedBy.Position || Real.IsZeroApprox(projectileScatterRadius) || !projectileEntity.TryGetComponent(out RadiusComponent radius) || !(initialTarget.Position.IsApproxEqual(projectileEntity.Position.Value) || radius.Value < projectileScatterRadius))
                return initialTarget;

            Q64.Vector3 randomConeDirection = CalculateScatterWithinCircle(projectileScatterRadius, randomGenerator);

            return initialTarget.Position + randomConeDirection;
        }

        /// <summary>
        /// Picks a uniform point in a horizontal disc by drawing the squared distance uniformly and
        /// taking its root. For radius 2, sqrRadius is 4; a draw of 0.25 gives squared offset 1, so
        /// distance 1. A plain uniform distance would crowd points at the centre.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Q64.Vector3 CalculateScatterWithinCircle(Real radius, Q64.Random randomGenerator)
        {
            Real sqrRadius = radius * radius;

            Real sqrRandomOffset = sqrRadius * randomGenerator.NextReal();
            Real angle = Real.PI2 * randomGenerator.NextReal();

            // The Y component is a tiny positive value, not zero, so the offset is never purely
            // horizontal.
            Q64.Vector3 randomConeDirection = new Q64.Vector3(Real.Sqrt(sqrRandomOffset) * Real.Cos(angle), 0.00000000000_000001, Real.Sqrt(sqrRandomOffset) * Real.Sin(angle));

            return randomConeDirection;
        }

        /// <summary>
        /// Compiled only in DEBUG builds; the call is dropped entirely elsewhere.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private static void AssertCorrectProjectileTargetOnCreation(Entity<Sim> projectileEntity, ProjectileComponent projectile)
        {
            if (!projectile.HasTarget)
                return;

            // Tolerance in world units between the projectile's position and its target when
            // created.
            const double kMaxDebugProjectileInitialTargetDistanceError = 0.0001;

            Real distanceToTarget = Q64.Vector3.Distance(projectileEntity.Position.Value, projectile.Target.Position);

            bool isDistanceCorrect = distanceToTarget <= kMaxDebugProjectileInitialTargetDistanceError;

            // Projectiles with scatter are allowed to start targeting anywhere inside the scatter radius.
            if (!isDistanceCorrect)
            {
                if (projectileEntity.TryGetComponent(out RadiusComponent radius))
                {
                    if (distanceToTarget <= radius.Value)
                        return;
                }
            }

            DebugExt.Assert(isDistanceCorrect, $"Projectile: {projectile} will not start by aiming at the target position correctly. Distance To Target: {distanceToTarget}, TargetPosition: {projectile.Target.Position}, ProjectilePosition: {projectileEntity.Position.Value}");
        }
    }
}
