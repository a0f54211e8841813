using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// The kinds of entity the AI makes for itself, each with the components it keeps.
    /// </summary>
    public enum EntityOf
    {
        AIGroup,
        HealthPotentialFieldEntity,
    }

    public static class EntityOfExtensions
    {
        /// <summary>
        /// Makes an entity of the kind: an AI group keeps its members, its own member data (the
        /// influence fields), its teams, its area abilities, its move and attack orders, its
        /// placement and merging and its tree; a health potential field keeps its influence map.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Entity<Sim> CreateEntity(this EntityProcess<Sim, SimCreationPayload> entityProcess, EntityOf kind)
        {
            Entity<Sim> entity = entityProcess.MakeEntity(kind.ToString());
            AddComponents(entity, kind);
            return entity;
        }

        /// <summary>
        /// Gives the entity the components of the kind.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddComponents(Entity<Sim> entity, EntityOf kind)
        {
            switch (kind)
            {
                case EntityOf.AIGroup:
                    var group = new AIGroupComponent<Sim>();
                    group.Type = AIGroupType.None;
                    entity.AddComponent(group);
                    entity.AddComponent(new AIGroupMembersComponent(entity));
                    entity.AddComponent(new AIGroupMemberComponent<Sim>());
                    entity.AddComponent(new TargetTeamComponent());
                    entity.AddComponent(new AreaOfEffectReferenceCountComponent());
                    entity.AddComponent(new AIMoveComponent());
                    entity.AddComponent(new AIAttackComponent<Sim>());
                    entity.AddComponent(new AIGroupMergePlacementComponent());
                    entity.AddComponent(new AIGroupMergeComponent());
                    entity.AddComponent(new AIAbilityTargetComponent { Abilities = new Carbon.Core.Collections.Collection<AIAbilityTargetPayload>() });
                    break;
                case EntityOf.HealthPotentialFieldEntity:
                    entity.AddComponent(new SimInfluenceMapComponent());
                    break;
            }
        }
    }
}
