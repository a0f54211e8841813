using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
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
            EntityBlueprint projectileBlueprint = projectileCreationPayload.ProjectileBlueprint;
            ProjectileAttributes projectileAttributes = projectileBlueprint.GetElement<ProjectileAttributes>();

            // Aim is resolved before the entity exists so the same scattered target feeds both the
            // initial orientation and the trajectory.
            Target<Sim> projectileTarget = DetermineInitialAimAtTarget(projectileCreationPayload.LaunchingEntity, projectileAttributes, projectileCreationPayload.TargetAtLaunch, projectileCreationPayload.ProjectileScatterRadius, randomGenerator);
            Q64.Vector3 aimAtPosition = projectileTarget.TargetPosition;

            // The projectile is made where it is launched, for the launching commander, as a
            // child of the launching entity.
            SimCreationPayload projectileCreationData = new SimCreationPayload
            {
                CommanderEntity = projectileCreationPayload.LaunchingCommander,
                ParentEntity = projectileCreationPayload.LaunchingEntity,
                HasPosition = true,
                Position = projectileCreationPayload.LaunchingPosition,
            };

            // Orientation is derived from the spawn position, facing the aim on the ground plane.
            Q64.Vector3 toAim = aimAtPosition - projectileCreationData.Position;
            projectileCreationData.HasOrientation = true;
            projectileCreationData.Orientation = Orientation2.FromDirectionOrDefault(new Q64.Vector2(toAim.X, toAim.Z), Orientation2.Zero);

            Entity<Sim> projectileEntity = entityProcess.MakeAndInitializeEntity(new EntityMakerPayload<SimCreationPayload>
            {
                Label = projectileBlueprint.Name,
                Blueprint = projectileBlueprint,
                LifetimeStage = EntityLifetimeStage.Completed,
                CreationPayload = projectileCreationData,
            });

            // Runs once the entity and its components exist; the captured aim target is fixed at
            // this point.
            ProjectileComponent projectile = projectileEntity.AddComponent(ProjectileComponent.Reserve(projectileAttributes));

            projectile.LaunchingEntity = projectileCreationPayload.LaunchingEntity;
            projectile.WeaponProxy = projectileCreationPayload.WeaponProxy;
            projectile.LaunchingCommander = projectileCreationPayload.LaunchingCommander;
            projectile.Target = projectileTarget;
            projectile.LastKnownTargetPosition = aimAtPosition;
            projectile.CurrentState = UninitializedProjectileState.Instance;

            // The projectile flies at its mover's speed; with no mover it gets no speed and is
            // expected to be idle until its lifetime ends.
            MoverAttributes moverAttributes = projectileBlueprint.GetElement<MoverAttributes>();
            projectile.Speed = moverAttributes != null ? moverAttributes.MaximumSpeed : Real.Zero;
            Debug.Assert(moverAttributes != null || projectileAttributes.HasLifetime, $"Projectile will not fly into target, despite having no speed Entity <{projectileEntity}> <{projectile.WeaponProxy}>");

            // The projectile keeps aiming at its target through a targeting state machine of its
            // own, which follows the one target as the projectile's attributes say.
            if (projectileCreationPayload.LaunchingTargetingAttributes != null)
            {
                SingleTargetTargetingState projectileStateTargetingState = SingleTargetTargetingState.Reserve();
                projectileStateTargetingState.Setup(projectileTarget, projectileAttributes.TrackingMode, projectileAttributes.LeadingMode, Q64.Vector3.Zero);
                TargetingInitializer.AttachTargetingStateMachineComponent(projectileEntity, projectileCreationPayload.LaunchingTargetingAttributes, projectileStateTargetingState, entityProcess, profiler);
            }

            entityProcess.Post(ProjectileComponentAttachedEvent.GetEvent(projectileEntity));

            return projectileEntity;
        }

        /// <summary>
        /// Returns the target unchanged when the scatter radius is zero or the target is not valid.
        /// Otherwise the target becomes the position shifted by a random point in the scatter
        /// circle.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Target<Sim> DetermineInitialAimAtTarget(Entity<Sim> projectileEntity, ProjectileAttributes projectileAttributes, Target<Sim> initialTarget, Real projectileScatterRadius, Q64.Random randomGenerator)
        {
            if (projectileScatterRadius <= Real.Zero || !initialTarget.TargetIsValid)
                return initialTarget;

            Q64.Vector3 randomConeDirection = CalculateScatterWithinCircle(projectileScatterRadius, randomGenerator);

            return Target<Sim>.Create(initialTarget.TargetPosition + randomConeDirection);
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
            Real angle = Real.TwoPi * randomGenerator.NextReal();

            // The Y component is a tiny positive value, not zero, so the offset is never purely
            // horizontal.
            Q64.Vector3 randomConeDirection = new Q64.Vector3(Real.Sqrt(sqrRandomOffset) * Real.Cos(angle), Real.FromRawValue(1), Real.Sqrt(sqrRandomOffset) * Real.Sin(angle));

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

            // Tolerance in world units between the projectile's aim and its target when created.
            Real kMaxDebugProjectileInitialTargetDistanceError = Real.FromRawValue(1 << 18);

            Real distanceToTarget = (projectile.LastKnownTargetPosition - projectile.Target.TargetPosition).Magnitude;

            bool isDistanceCorrect = distanceToTarget <= kMaxDebugProjectileInitialTargetDistanceError;

            Debug.Assert(isDistanceCorrect, $"Projectile: {projectile} will not start by aiming at the target position correctly. Distance To Target: {distanceToTarget}, TargetPosition: {projectile.Target.TargetPosition}, ProjectilePosition: {PositionComponent.GetPosition3(projectileEntity)}");
        }
    }
}
