/*
 * Evaluates a requirement tree for a subject entity. CheckRequirementsSatisfied first retargets
 * the subject when the requirement names a relation, then looks up a handler by the requirement's
 * exact runtime type. The And, None, Not and Or handlers recurse back into it for each child, so
 * retargeting and dispatch apply at every level. Derived validators supply FindRelativeEntity and
 * can add handlers to the protected map, and failure reasons and context objects are kept on the
 * validator between calls.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Core.Numerics;
using Carbon.Core.Pooling;
using Carbon.Core.Profiling;
using Carbon.Simulation.Data;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public abstract class RequirementValidator<TEntity> where TEntity : EntityType
    {
        /// <summary>
        /// Returned for requirement types with no handler, so an unknown type passes rather than
        /// fails.
        /// </summary>
        protected const bool kDefaultValidationResult = true;
        private const int kMaxContextObjects = 5;
        /// <summary>
        /// Starting capacity of the failure-reason collection.
        /// </summary>
        private const int kMaxReasonsForFailure = 5;

        protected delegate bool SatisfyDelegate(RequirementValidator<TEntity> validator, RequirementContext<TEntity> context, RequirementBase requirementData);

        protected readonly Collection<FailureID> mFailureReasons;
        protected readonly TypedObjectCollection mContextObjects;
        /// <summary>
        /// Keyed by exact runtime type: a subclass of AndRequirement would not match the
        /// AndRequirement entry and would get the default result instead.
        /// </summary>
        protected readonly Dictionary<System.Type, SatisfyDelegate> SupportedRequirements;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected RequirementValidator()
        {
            mFailureReasons = new Collection<FailureID>(kMaxReasonsForFailure);
            mContextObjects = new TypedObjectCollection();
            SupportedRequirements = new Dictionary<System.Type, SatisfyDelegate>
            {
                { typeof(AndRequirement), SatisfyAndRequirement },
                { typeof(NoneRequirement), SatisfyNoneRequirement },
                { typeof(NotRequirement), SatisfyNotRequirement },
                { typeof(OrRequirement), SatisfyOrRequirements },
            };
        }

        public Collection<FailureID> FailureReasons
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mFailureReasons;
            }
        }

        public TypedObjectCollection ContextObjects
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mContextObjects;
            }
        }

        /// <summary>
        /// Each call reserves a separate collection from the pool, with kMaxContextObjects as its
        /// argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TypedObjectCollection GetContextObjectScratchpad()
        {
            using (Profiler.Marker("RequirementValidatorGetContextScratchPad"))
                return PooledObject<TypedObjectCollection, int>.Reserve(kMaxContextObjects);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReturnContextObjectScratchpad()
        {
            using (Profiler.Marker("RequirementValidatorReturnContextScratchpad"))
                PooledObject<TypedObjectCollection, int>.Release(mContextObjects);
        }

        protected abstract Entity<TEntity> FindRelativeEntity(Entity<TEntity> subject, RequirementBase requirementData);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckRequirementsSatisfied(RequirementContext<TEntity> context, RequirementBase requirementData)
        {
            // RelationSelf skips the lookup, so the subject stays as passed in.
            if (requirementData.RelativeEntity != EntityRelationDescription.RelationSelf)
            {
                using (Profiler.Marker("RequirementValidatorRelationCheck"))
                {
                    // Magic part to make this requirement system work nicely with the abilities
                    // This part re-targets the target using the description.
                    Entity<TEntity> relatedEntity = FindRelativeEntity(context.SubjectEntity, requirementData);
                    // A relation that resolves to no entity fails the requirement before its type
                    // is even looked at, so even a NotRequirement returns false here.
                    if (relatedEntity == null)
                        return false;

                    // The context is passed by value, so only this check and its children see the
                    // retargeted subject.
                    context.SubjectEntity = relatedEntity;
                }
            }

            System.Type requirementType = requirementData.GetType();
            SatisfyDelegate requirementFunction;
            // On a miss, the type is logged and the method falls through to
            // kDefaultValidationResult below.
            if (!SupportedRequirements.TryGetValue(requirementType, out requirementFunction))
            {
                using (Profiler.Marker("RequirementValidatorRequirementNotSupported"))
                    Log.Debug("RequirementValidatorCheckRequirementsSatisfiedNotSupported", "The requirement of type {0} for relation type {1} is not supported by the RequirementValidator", requirementType, requirementData.RelativeEntity);
            }
            else
            {
                using (Profiler.Marker("RequirementValidatorRequirementFunction"))
                    return requirementFunction(this, context, requirementData);
            }

            return kDefaultValidationResult;
        }

        /// <summary>
        /// There is no short-circuit: every child is evaluated even after one fails, and an empty
        /// array leaves the result true. Each child receives the context as this call got it, after
        /// any retargeting.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfyAndRequirement(RequirementValidator<TEntity> validator, RequirementContext<TEntity> context, RequirementBase requirementData)
        {
            bool isSatisfied = true;

            using (Profiler.Marker("RequirementValidatorAndRequirement"))
            {
                // The as-cast gives an AndRequirement because dispatch picked this handler by
                // exact type.
                foreach (Reference<RequirementBase> requirementReference in (requirementData as AndRequirement).Requirements)
                {
                    MinAssert.Reference(requirementReference);

                    if (!validator.CheckRequirementsSatisfied(context, requirementReference.Target))
                        isSatisfied = false;
                }
            }

            return isSatisfied;
        }

        /// <summary>
        /// True only when no child is satisfied; every child is still evaluated, and an empty array
        /// gives true. With two children of which one is satisfied, the result is false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfyNoneRequirement(RequirementValidator<TEntity> validator, RequirementContext<TEntity> context, RequirementBase requirementData)
        {
            bool isSatisfied = true;

            using (Profiler.Marker("RequirementValidatorNoneRequirement"))
            {
                foreach (Reference<RequirementBase> requirementReference in (requirementData as NoneRequirement).Requirements)
                {
                    MinAssert.Reference(requirementReference);

                    if (validator.CheckRequirementsSatisfied(context, requirementReference.Target))
                        isSatisfied = false;
                }
            }

            return isSatisfied;
        }

        /// <summary>
        /// Negates one child: a child that fails, including one whose relation finds no entity,
        /// makes this true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfyNotRequirement(RequirementValidator<TEntity> validator, RequirementContext<TEntity> context, RequirementBase requirementData)
        {
            bool isSatisfied = true;

            using (Profiler.Marker("RequirementValidatorNotRequirement"))
            {
                MinAssert.Reference((requirementData as NotRequirement).Requirement, "Requirement");

                if (validator.CheckRequirementsSatisfied(context, (requirementData as NotRequirement).Requirement.Target))
                    isSatisfied = false;
            }

            return isSatisfied;
        }

        /// <summary>
        /// Returns at the first satisfied child, so later children are not evaluated; no children,
        /// or none satisfied, gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfyOrRequirements(RequirementValidator<TEntity> validator, RequirementContext<TEntity> context, RequirementBase requirementData)
        {
            using (Profiler.Marker("RequirementValidatorOrRequirement"))
            {
                foreach (Reference<RequirementBase> requirementReference in (requirementData as OrRequirement).Requirements)
                {
                    MinAssert.Reference(requirementReference);

                    if (validator.CheckRequirementsSatisfied(context, requirementReference.Target))
                        return true;
                }

                return false;
            }
        }
    }
}
