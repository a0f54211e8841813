/*
 * Builds the entity initializer that starts an entity on the level spline named by its blueprint's
 * SplineFollowingAttributes.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static class SplineFollowingInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            var attachArgs = (SplineFollowingAttributes)attributes;
            // The process must be a Sim.Simulation. The spline layer comes from its
            // LevelAttributes entry, fetched with a null key. StartFollowingSpline attaches the
            // follower component if the entity lacks one.
            SplineFollowingProcessor.StartFollowingSpline(entity, attachArgs.Spline, ((Sim.Simulation)entityProcess).AttributeDB.GetEntry<LevelAttributes>(null).SplineLayerRef.Value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // The closure captures entityProcess so the follower starts on the spline of this
            // process's level.
            EntityInitializer<Sim> initializer = delegate(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
            {
                Initializer(entity, attributes, entityBlueprint, entityProcess);
            };
            return initializer;
        }
    }
}
