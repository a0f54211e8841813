/*
 * Describes what a requirement is checked against: an optional subject entity, an optional
 * position with a flag telling whether it is set, and an optional commander. The constructors
 * cover a target, a lone entity, a position, and an entity with a position, and each one sets all
 * four fields.
 */
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public struct RequirementContext<TEntity> where TEntity : EntityType
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private RequirementContext(Entity<TEntity> subject, Vector3 position, Entity<TEntity> commander, bool hasPosition)
        {
            this.SubjectEntity = subject;
            this.SubjectPosition = position;
            this.SubjectCommander = commander;
            this.HasPosition = hasPosition;
        }

        /// <summary>
        /// From a target, the entity is kept only when the target uses one; otherwise it is
        /// Entity.None. Both the position and HasPosition follow TargetIsValid, and the position is
        /// zero when the target is not valid.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RequirementContext(Target<TEntity> target, Entity<TEntity> commander)
            : this(target.UseTargetEntity ? target.TargetEntity : Entity<TEntity>.None,
                   target.TargetIsValid ? target.TargetPosition : Vector3.Zero,
                   commander,
                   target.TargetIsValid)
        {  
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RequirementContext(Target<TEntity> target)
            : this(target, null)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RequirementContext(Entity<TEntity> subject)
            : this(subject, null)
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RequirementContext(Entity<TEntity> subject, Entity<TEntity> commander)
        {
            this.SubjectEntity = subject;
            this.SubjectPosition = Vector3.Zero;
            this.SubjectCommander = commander;
            this.HasPosition = false;
        }

        /// <summary>
        /// A context built from a position alone has a null subject and HasPosition set to true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RequirementContext(Vector3 position, Entity<TEntity> commander)
            : this(null, position, commander, true)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RequirementContext(Entity<TEntity> subject, Vector3 position, Entity<TEntity> commander)
        {
            this.SubjectEntity = subject;
            this.SubjectPosition = position;
            this.SubjectCommander = commander;
            this.HasPosition = true;
        }

        public Entity<TEntity> SubjectEntity;
        public Vector3 SubjectPosition;
        /// <summary>
        /// Only a constructor can set HasPosition, while the other fields stay writable. A context
        /// built from an entity alone has HasPosition false and a zero position.
        /// </summary>
        public readonly bool HasPosition;
        public Entity<TEntity> SubjectCommander;
    }
}
