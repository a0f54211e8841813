/*
 * Holds the check that EntityRegistryProcessor.CanRegister runs before an entity is added to a
 * registry.
 */
using System.Runtime.CompilerServices;
using Carbon;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Scripting.Lua;

namespace Carbon.Simulation
{
    //--------------------------------------------------------------------------
    //-- EntityRegistryHelpers                                                --
    //--------------------------------------------------------------------------
    public static class EntityRegistryHelpers
    {
        /// <summary>
        /// Returns true for any registry, entity and validator, null ones included, so every
        /// register request whose registry is found is accepted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool PassesRegisterPrerequisites<TEntity>(EntityRegistry<TEntity> register, Entity<Sim> registeringEntity, RequirementValidator<Sim> validator) where TEntity : EntityType
        {
            return true;
        }
    }
}
