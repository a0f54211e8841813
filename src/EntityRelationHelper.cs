using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Resolves an entity relation description slot by slot, starting at the subject.
    /// </summary>
    public static class EntityRelationHelper<TEntity> where TEntity : EntityType
    {
        public delegate bool RelativeEntityDelegate(Entity<TEntity> entity, out Entity<TEntity> relativeEntity);

        /// <summary>
        /// Bound by the weapon side, which knows where a weapon keeps its holder. While it is
        /// unbound, a weapon-owner step finds nothing and the walk fails.
        /// </summary>
        public static RelativeEntityDelegate sGetWeaponOwner;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryFindRelativeEntity(Entity<TEntity> subject, EntityRelationDescription relationDescription, out Entity<TEntity> relativeEntity)
        {
            // The walk starts at the subject; SubjectEntity and NonRelative leave it as it is, so
            // RelationSelf returns the subject itself.
            relativeEntity = subject;

            for (var i = 0; i < EntityRelationDescription.kMaxSlots; ++i)
            {
                switch (relationDescription[i].Type)
                {
                    case EntityRelationType.SubjectEntity:
                    case EntityRelationType.NonRelative:
                        break;
                    case EntityRelationType.AttackWeaponOwner:
                        // Successive slots chain: two owner slots give the owner's owner.
                        if (sGetWeaponOwner == null || !sGetWeaponOwner(relativeEntity, out relativeEntity))
                        {
                            return false;
                        }
                        break;
                    default:
                        return false;
                }
            }

            return true;
        }
    }
}
