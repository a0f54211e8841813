/*
 * Checks a buff's target instances by resolving each ID in the attribute database. For every
 * distinct instance, it also resolves the property path of each attribute-component effect against
 * that instance. An ID that does not resolve, or a path that does not resolve, fails the buff. A
 * set on the validator skips instances already checked within the call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    //------------------------------------------------------------------------
    // Validates BuffAttributes
    public class BuffAttributeValidator : AttributeValidatorBase<BuffAttributes>
    {
        private const string kBothAttributesUsed = "Only one of TargetAttributesType or TargetAttributes should be used.";
        private const string kNoAttributesUsed = "Either TargetAttributesType or TargetAttributes should be specified.";
        private const string kTargetAttributesTypeUnresolved = "Could not resolve TargetAttributesType.";
        private const string kTargetAttributesUnresolved = "Could not find target attributes instance {0}.";
        private const string kInstanceBuffPathUnresolvedFormat = "Cannot resolve the property path for instance buff against instance {0}.";

        /// <summary>
        /// Shared by all calls on this validator instance. It is cleared at the start of each call,
        /// so entries left by an early failure do not carry into the next call.
        /// </summary>
        private readonly HashSet<ObjectBase> mInstancesToResolveAgainstScratchpad = new HashSet<ObjectBase>(); 
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, BuffAttributes obj)
        {
            mInstancesToResolveAgainstScratchpad.Clear();

            foreach (var id in obj.TargetInstanceIDs)
            {
                var instance = attributeDb.ResolveReference(id, false);

                // A null result means the ID was not found; the message shows the ID.
                if (instance == null)
                {
                    return new ValidationResult(obj, ValidationResult.ResultValues.Failed, String.Format(this.GetType().Name + " : \n" + kTargetAttributesUnresolved, id));
                }

                if (!mInstancesToResolveAgainstScratchpad.Add(instance))
                {
                    // No need to try resolving against the same instance multiple times.
                    continue;
                }
                
                // If there are instance buffs configured, then this will try and resolve
                // the reflection property path of the instance buff against the specified instances
                // The situation we want to avoid is this buff will never be applied because it cannot resolve
                foreach (var effect in obj.AppliedEffects)
                {
                    // Effects of any other type have no property path and are not checked.
                    var component = effect as AttributeComponentBuffEffectAttributes;
                    if (component != null)
                    {
                        var result = PropertyReference.Resolve(instance, component.Property);
                        
                        // Any status other than Resolved fails and names the instance. With two
                        // target IDs that point at the same instance, the second is skipped by the
                        // set above, so the path is resolved only once.
                        if (result.Status != PropertyReferenceStatus.Resolved)
                        {
                            return new ValidationResult(obj, ValidationResult.ResultValues.Failed, String.Format(this.GetType().Name + " : \n" + kInstanceBuffPathUnresolvedFormat, instance.ToString()));
                        }
                    }
                }
            }

            mInstancesToResolveAgainstScratchpad.Clear();
            
            return ValidationResult.Passed;
        }
    }
}
