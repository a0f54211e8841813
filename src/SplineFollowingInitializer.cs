using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public static class SplineFollowingInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            var attachArgs = new SimAttachArgs<SplineFollowingComponent>(entityProcess.Context);
            entity.AttachSplineFollowingComponent(attachArgs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // The initializer object comes from a shared pool slot, so the closure set below is
            // replaced on every call.
            EntityInitializer<Sim> initializer = ModuleCore<Sim>.Instance.PoolAccessor.Get<EntityInitializer<Sim>>(ComponentLibrary.InitSplineFollowingIndex);
            // The closure captures entityProcess so the attach args are built against this
            // process's context.
            initializer.Process = delegate(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
            {
                Initializer(entity, attributes, entityBlueprint, entityProcess);
            };
            return initializer;
        }
    }
}
