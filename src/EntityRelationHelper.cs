/*
 * Walks an entity relation description slot by slot, starting from a subject entity, to reach a
 * related entity. Only AttackWeaponOwner slots move the walk, through a weapon-owner look-up
 * delegate that the Sim subclass's static constructor binds to Sim.GetWeaponOwner. NonRelative and
 * SubjectEntity slots leave the current entity as it is. When a trace string builder exists, each
 * step appends a short tag for its slot kind.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Profiling;

namespace Carbon.Simulation
{
    public abstract class EntityRelationHelper<TEntity> where TEntity : EntityType
    {
        protected delegate bool RelativeEntityDelegate(Entity<TEntity> entity, out Entity<TEntity> relativeEntity);

        protected static RelativeEntityDelegate sGetWeaponOwner;

        private static System.Text.StringBuilder sRelativeEntityStackStringBuilder;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Entity<TEntity> FindRelativeEntity(Entity<TEntity> subject, Carbon.Simulation.Data.EntityRelationDescription relationDescription)
        {
            // The success flag is discarded, so the caller gets whatever entity the walk held when
            // it stopped; for an Invalid first slot, that is the subject itself.
            TryFindRelativeEntity(subject, relationDescription, out var relativeEntity);
            return relativeEntity;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryFindRelativeEntity(Entity<TEntity>                       subject,
                                                 Data.EntityRelationDescription relationDescription,
                                                 out Entity<TEntity> relativeEntity)
        {
            using var s1 = Profiler.Marker("EntityRelationHelperTryFindRelativeEntity");

            // Because the walk starts from the subject, a description made only of SubjectEntity
            // or NonRelative slots yields the subject.
            relativeEntity = subject;

            // The trace builder is cleared so each call's tags stand alone; while the builder is
            // null, every trace step is skipped.
            sRelativeEntityStackStringBuilder?.Clear();
            
            // Every one of the kMaxSlots slots is read, so an unused slot must hold a kind that
            // passes through; an Invalid slot anywhere ends the walk with false.
            for (var i = 0; i < Data.EntityRelationDescription.kMaxSlots; ++i)
            {
                switch (relationDescription[i].Type)
                {
                    case Carbon.Simulation.Data.EntityRelationType.AttackWeaponOwner:
                        {
                            // Replaces relativeEntity with its weapon owner, so successive slots
                            // chain, for example two OWN slots give the owner's owner. While no
                            // derived class has bound the look-up, the step finds nothing.
                            if (sGetWeaponOwner == null || !sGetWeaponOwner(relativeEntity, out relativeEntity))
                            {
                                return false;
                            }

                            sRelativeEntityStackStringBuilder?.Append(" OWN");

                            break;
                        }
                    case Data.EntityRelationType.NonRelative:
                        {
                            sRelativeEntityStackStringBuilder?.Append(" NON");

                            break;
                        }
                    case Data.EntityRelationType.SubjectEntity:
                        {
                            sRelativeEntityStackStringBuilder?.Append(" SUB");

                            break;
                        }
                    case Data.EntityRelationType.Invalid:
                        {
                            Assert.Fail("Trying to use an invalid entity relation.");

                            return false;
                        }
                    default:
                        {
                            Assert.Fail($"Type({relationDescription[i].Type}) is not supposed to be used as an {nameof(Data.EntityRelationDescription)}.");

                            return false;
                        }
                }
            }

            return true;
        }
    }

    public class SimEntityRelationHelper : EntityRelationHelper<Sim>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static SimEntityRelationHelper()
        {
            // Static fields of a generic class exist once per type argument, so this binding
            // serves every EntityRelationHelper<Sim> caller.
            sGetWeaponOwner = Sim.GetWeaponOwner;
        }
    }
}
