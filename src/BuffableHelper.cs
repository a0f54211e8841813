using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static class BuffableHelper
    {
        /// <summary>
        /// Returns the commander's buffed copy only when at least one buff affecting the commander
        /// targets this suid. Otherwise it returns the argument unchanged, so the result can always
        /// be used in its place.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TAttribute GetCommanderBuffedElementForAttribute<TAttribute, TEntity>(TAttribute attribute, Entity<TEntity> commander)
            where TAttribute : ObjectBase
            where TEntity : EntityType
        {
            Suid suid = attribute.Suid;
            BuffableComponent<TEntity> buffs = commander.GetComponent<BuffableComponent<TEntity>>();
            if (buffs == null)
                return attribute;
            // The buffs applied to the commander's buffers are inspected. The first match ends the
            // search, because the buffed element is looked up by suid no matter which buff matched.
            foreach (AttributeBuffer buffer in buffs.Bucket.BufferMap)
            {
                foreach (AppliedBuffEntry buff in buffer.AppliedBuffs)
                {
                    if (buff.Buff.Target == suid || buff.Buff.Target == Suid.Zero)
                        return commander.GetBuffedElement<TAttribute, TEntity>(suid);
                }
            }
            return attribute;
        }

        /// <summary>
        /// Rebuilds entityBlueprint.BuffableReferences from scratch. It holds the blueprint's own
        /// elements (except the buffable flag element itself), plus everything that the starting
        /// buffs of its buffable element target. scratchpad is shared working storage and is left
        /// empty on return.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetBuffableAttributes(EntityBlueprint entityBlueprint, IAttributeDatabase attributeDatabase, SELRENEXHashSet<ObjectBase> scratchpad)
        {
            // Cleared first so entries left by an earlier caller do not leak into this blueprint.
            scratchpad.Clear();

            foreach (Reference<EntityBlueprintElement> element in entityBlueprint.ElementsArray)
            {
                EntityBlueprintElement attributes = element.Resolved;
                if (attributes is BuffableAttributes)
                    continue;

                // The set drops duplicates when a buff below targets an attribute that is already
                // added here.
                scratchpad.Add(attributes);
            }

            foreach (Reference<EntityBlueprintElement> element in entityBlueprint.ElementsArray)
            {
                if (!(element.Resolved is BuffableAttributes buffable) || buffable.StartingBuffs == null)
                    continue;

                foreach (Reference<BuffAttributes> attribute in buffable.StartingBuffs)
                {
                    if (!IsTypeBuff(attribute.Resolved))
                        continue;

                    GetAttributesTargetedBy(attributeDatabase, attribute.Resolved, scratchpad);
                }
            }

            // A new array replaces the old one, so earlier contents are discarded rather than
            // merged.
            entityBlueprint.BuffableReferences = new ObjectBase[scratchpad.Count];

            int index = 0;
            foreach (ObjectBase attribute in scratchpad)
            {
                entityBlueprint.BuffableReferences[index++] = attribute;
            }

            scratchpad.Clear();
        }

        /// <summary>
        /// True while the buff is applied to one of the entity's buffers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsActiveBuffed<TEntity>(Entity<TEntity> entity, BuffAttributes buff)
            where TEntity : EntityType
        {
            BuffableComponent<TEntity> buffableComponent = entity.GetComponent<BuffableComponent<TEntity>>();
            if (buffableComponent == null)
                return false;

            foreach (AttributeBuffer buffer in buffableComponent.Bucket.BufferMap)
            {
                foreach (AppliedBuffEntry applied in buffer.AppliedBuffs)
                {
                    if (ReferenceEquals(applied.Buff, buff))
                        return true;
                }
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsTypeBuff(BuffAttributes buff)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsInstanceBuff(BuffAttributes buff)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsBuffAppliedToType(BuffAttributes buff, System.Type type)
        {
            if (buff.TargetAttributesTypeReference == null)
                return false;

            // Types are compared for exact equality, so a derived type does not match its
            // base.
            return buff.TargetAttributesTypeReference == type;
        }

        /// <summary>
        /// True if any modification's buff is a type buff applied to exactly this type. An empty
        /// collection gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsTypeAffectedByBuffModifications(Collection<BuffModifiedAction> buffModifications, System.Type type)
        {
            foreach (var modificaton in buffModifications)
            {
                if (IsTypeBuff(modificaton.BuffEntry.Buff) && IsBuffAppliedToType(modificaton.BuffEntry.Buff, type))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds the attributes object the buff targets when it is no EntityBlueprintElement (the
        /// blueprint's elements are added by the blueprint itself). A buff with no target adds
        /// nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetAttributesTargetedBy(IAttributeDatabase attributeDatabase, BuffAttributes buff, SELRENEXHashSet<ObjectBase> buffables)
        {
            if (buff.Target == Suid.Zero)
                return;

            Suid suid = buff.Target;

            ObjectBase element = attributeDatabase.GetObject(suid);
            if (element == null)
                return;

            if (element is EntityBlueprintElement)
                return;

            buffables.Add(element);
        }

        /// <summary>
        /// Uses the blueprint the entity was initialized from. Null when the entity has no
        /// blueprint or the blueprint has no TElement.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TElement GetBuffedElement<TElement, TEntity>(this Entity<TEntity> entity)
            where TElement : EntityBlueprintElement, new()
            where TEntity : EntityType
        {
            var blueprintImplementationComponent = entity.GetComponent<EntityInitializationComponent<TEntity>>();
            TElement unbuffed = blueprintImplementationComponent?.Blueprint.FindElement<TElement>();
            if (unbuffed == null)
                return null;
            return entity.GetBuffedElement<TElement, TEntity>(blueprintImplementationComponent.Blueprint, unbuffed.Suid);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TElement GetBuffedElement<TElement, TEntity>(this Entity<TEntity> entity, EntityBlueprint blueprint)
            where TElement : EntityBlueprintElement, new()
            where TEntity : EntityType
        {
            TElement unbuffed = blueprint.FindElement<TElement>();
            if (unbuffed == null)
                return null;
            return entity.GetBuffedElement<TElement, TEntity>(blueprint, unbuffed.Suid);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TElement GetBuffedElement<TElement, TEntity>(this Entity<TEntity> entity, Suid suid)
            where TElement : ObjectBase
            where TEntity : EntityType
        {
            var blueprintImplementationComponent = entity.GetComponent<EntityInitializationComponent<TEntity>>();
            return entity.GetBuffedElement<TElement, TEntity>(blueprintImplementationComponent.Blueprint, suid);
        }

        /// <summary>
        /// Lookup order is as follows. A suid that has no buffer in the entity's buff bucket (or an
        /// entity without one) returns the unbuffed element, found by type. Anything else is the
        /// buffed copy in the bucket's buffer for the suid. The result is null if the blueprint
        /// lacks the element or the buffer holds another type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TElement GetBuffedElement<TElement, TEntity>(this Entity<TEntity> entity, EntityBlueprint blueprint, Suid suid)
            where TElement : ObjectBase
            where TEntity : EntityType
        {
            var attributesContainerComponent = entity.GetComponent<BuffableComponent<TEntity>>();
            AttributeBuffer unbuffed = null;
            if (attributesContainerComponent == null || !attributesContainerComponent.Bucket.BufferMap.TryGetValue(suid, out unbuffed))
                return blueprint.GetElementByType(typeof(TElement)) as TElement;

            ObjectBase buffed = unbuffed.BuffedObj;

            return buffed as TElement;
        }
    }
}
