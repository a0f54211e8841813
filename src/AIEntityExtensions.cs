using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// What the AI's behaviour tree nodes ask of an entity.
    /// </summary>
    public static class AIEntityExtensions
    {
        /// <summary>
        /// The entity holds an ability assigned to it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasAssignedAbility(this Entity<Sim> entity)
        {
            return entity.HasComponent<AIAssignedAbilityComponentAttributes>();
        }

        /// <summary>
        /// The entity is a member of an AI group.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsMember(this Entity<Sim> entity)
        {
            return entity.TryGetComponent(out AIGroupMemberComponent<Sim> member) && member.AIGroupEntity.IsValid;
        }
    }
}
