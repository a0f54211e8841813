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
            InterfaceCollection buffs = commander.Get<PlayableCommanderComponent>().AttributesContainer.AffectingBuffs;
            // Only BuffAttributes entries are inspected. The first match ends the search, because
            // the buffed element is looked up by suid no matter which buff matched.
            foreach (BuffAttributes buff in buffs.IterateByType<BuffAttributes>())
            {
                if (buff.Attributes.TryGetValue(suid) != null)
                    return commander.GetBuffedElement<TAttribute, TEntity>(suid);
            }
            return attribute;
        }

        /// <summary>
        /// Rebuilds entityBlueprint.BuffableAttributes from scratch. It holds the blueprint's own
        /// attributes that have a Buffable part, plus everything that type buffs on the blueprint
        /// target. scratchpad is shared working storage and is left empty on return.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetBuffableAttributes(EntityBlueprint entityBlueprint, IAttributeDatabase attributeDatabase, SELRENEXHashSet<ObjectBase> scratchpad)
        {
            // Cleared first so entries left by an earlier caller do not leak into this blueprint.
            scratchpad.Clear();

            foreach (EntityBlueprintElement attributes in entityBlueprint.Attributes)
            {
                if (attributes.Buffable == null)
                    continue;

                // The set drops duplicates when a buff below targets an attribute that is already
                // added here.
                scratchpad.Add(attributes);
            }

            foreach (EntityBlueprintElement attribute in entityBlueprint.Attributes)
            {
                if (attribute.ClassSuid != BuffAttributes.ClassSuid)
                    continue;

                if (!IsTypeBuff((BuffAttributes)attribute))
                    continue;

                GetAttributesTargetedBy(attributeDatabase, (BuffAttributes)attribute, scratchpad);
            }

            // A new collection replaces the old one, so earlier contents are discarded rather than
            // merged.
            entityBlueprint.BuffableAttributes = new InterfaceCollection();

            foreach (ObjectBase attribute in scratchpad)
            {
                entityBlueprint.BuffableAttributes.Add(attribute);
            }

            scratchpad.Clear();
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
            if (buff.AppliedToTypes == null)
                return false;

            foreach (var element in buff.AppliedToTypes)
            {
                // Types are compared for exact equality, so a derived type does not match its
                // base.
                if (element.EntityType == type)
                    return true;
            }

            return false;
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
                if (IsTypeBuff(modificaton.Buff) && IsBuffAppliedToType(modificaton.Buff, type))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds every attribute the buff targets that is a BuffableAttributes but neither an
        /// EntityBlueprintElement nor an EntityBlueprintCollection. A buff with null Attributes
        /// adds nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetAttributesTargetedBy(IAttributeDatabase attributeDatabase, BuffAttributes buff, HashSet<ObjectBase> buffables)
        {
            if (buff.Attributes == null)
                return;

            for (int i = 0; i < buff.Attributes.Count; i++)
            {
                Suid suid = buff.Attributes.SortedSuid(i);

                ObjectBase element = attributeDatabase.GetObject(suid);
                if (!(element is BuffableAttributes))
                    continue;

                if (element is EntityBlueprintElement)
                    continue;

                if (element is EntityBlueprintCollection)
                    continue;

                buffables.Add(element);

                // For a structure, each upgrade entry is added as well, so lookups of upgrades by
                // suid resolve through BuffableAttributes.
                if (element is StructureAttributes structure)
                {
                    // This continue skips only the upgrades; the structure itself is already in
                    // the set.
                    if (structure.Upgradeable == null || structure.Upgradeable.Entries == null)
                        continue;

                    for (int upgradeIndex = 0; upgradeIndex < structure.Upgradeable.Entries.Count; upgradeIndex++)
                    {
                        var upgrade = structure.Upgradeable.Entries[upgradeIndex];
                        buffables.Add(upgrade);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the blueprint from the entity's BlueprintImplementationComponent. The element found
        /// by type is dereferenced, so the blueprint must contain a TElement.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TElement GetBuffedElement<TElement, TEntity>(this Entity<TEntity> entity)
            where TElement : EntityBlueprintElement, new()
            where TEntity : EntityType
        {
            var blueprintImplementationComponent = entity.Get<BlueprintImplementationComponent<TEntity>>();
            TElement unbuffed = blueprintImplementationComponent.Blueprint.Collection.TryGetElementByType<TElement>();
            return entity.GetBuffedElement<TElement, TEntity>(blueprintImplementationComponent.Blueprint, unbuffed.Suid);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TElement GetBuffedElement<TElement, TEntity>(this Entity<TEntity> entity, EntityBlueprint blueprint)
            where TElement : EntityBlueprintElement, new()
            where TEntity : EntityType
        {
            TElement unbuffed = blueprint.Collection.TryGetElementByType<TElement>();
            return entity.GetBuffedElement<TElement, TEntity>(blueprint, unbuffed.Suid);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TElement GetBuffedElement<TElement, TEntity>(this Entity<TEntity> entity, Suid suid)
            where TElement : ObjectBase
            where TEntity : EntityType
        {
            var blueprintImplementationComponent = entity.Get<BlueprintImplementationComponent<TEntity>>();
            return entity.GetBuffedElement<TElement, TEntity>(blueprintImplementationComponent.Blueprint, suid);
        }

        /// <summary>
        /// Lookup order is as follows. A suid that is not buffable returns the unbuffed element,
        /// found by type. An upgrade entry is read from the committed container by suid. Anything
        /// else is read from the committed container by the unbuffed suid. The result is null if
        /// the container lacks the suid or holds another type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TElement GetBuffedElement<TElement, TEntity>(this Entity<TEntity> entity, EntityBlueprint blueprint, Suid suid)
            where TElement : ObjectBase
            where TEntity : EntityType
        {
            TElement unbuffed = blueprint.BuffableAttributes.TryGet(suid) as TElement;
            if (unbuffed == null)
                return blueprint.Collection.TryGetElementByType<TElement>();

            if (unbuffed is StructureUpgradeEntry)
                return entity.Get<AttributesContainerComponent<TEntity>>().AttributesContainer.Commit().TryGet(suid) as TElement;

            var attributesContainerComponent = entity.Get<AttributesContainerComponent<TEntity>>();
            ObjectBase buffed = attributesContainerComponent.AttributesContainer.Commit().TryGet(unbuffed.Suid);

            return buffed as TElement;
        }
    }
}
