/*
 * Builds an entity initializer delegate that captures the event broadcaster, the attribute
 * database and the starting-buff flag. Each call gathers the blueprint's buffable objects into one
 * static scratch set and reserves a BuffableComponent whose bucket gets a buffer for each. It then
 * assigns the component, empties the set, optionally queues starting buffs and broadcasts
 * BuffBucketCreatedEvent. All calls for a given TEntity share the scratch set, so calls must not
 * overlap.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public class BuffableInitializer<TEntity> where TEntity : EntityType
    {
        #region Nested types
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Initializer(Entity<TEntity> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint, IEventBroadcaster eventBroadcaster, IAttributeDatabase attributeDatabase, bool applyStartingBuffs)
        {
            ASSERT.IsNotNull(entity, "Null Entity passed to BuffableInitializer.");

            // A non-empty set means another call is still between filling and clearing it.
            ASSERT.IsTrue(sAttributesScratchpad.Count == 0, "Concurrent access to BuffableInitializer!");

            // The blueprint's buffable objects, which GetBuffableAttributes leaves in its
            // BuffableReferences, each get a buffer in the bucket.
            BuffableHelper.GetBuffableAttributes(entityBlueprint, attributeDatabase, sAttributesScratchpad);
            foreach (ObjectBase buffable in entityBlueprint.BuffableReferences)
            {
                sAttributesScratchpad.Add(buffable);
            }

            var buffableComponent = BuffableComponent<TEntity>.Reserve(sAttributesScratchpad);
            entity.AssignComponent(buffableComponent);
            // Emptied right after Reserve, whose Bucket.Initialize has already built buffers from
            // it, so the next call starts from an empty set.
            sAttributesScratchpad.Clear();
            // The starting buffs, when asked for, go on the new bucket; they take effect when it
            // next recalculates.
            if (applyStartingBuffs && attributes is BuffableAttributes buffableAttributes && buffableAttributes.StartingBuffs != null)
            {
                foreach (Reference<BuffAttributes> startingBuff in buffableAttributes.StartingBuffs)
                {
                    // Each starting buff is added with the default stack count of 1.
                    buffableComponent.Bucket.AddBuff(startingBuff.Resolved);
                }
            }

            // Broadcast creation of the bucket after it is initialized.
            BuffBucketCreatedEvent<TEntity> bucketCreatedEvent = BuffBucketCreatedEvent<TEntity>.Reserve(entity, buffableComponent.Bucket);
            eventBroadcaster.BroadcastEvent(bucketCreatedEvent);
        }
        #endregion Nested types

        #region Fields
        private const int kUniqueBuffedAttributesEstimate = 100;
        /// <summary>
        /// Static fields of a generic class belong to each closed type, so each TEntity has its own
        /// set.
        /// </summary>
        private static readonly SELRENEXHashSet<ObjectBase> sAttributesScratchpad = new SELRENEXHashSet<ObjectBase>();
        #endregion Fields
         
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<TEntity> CreateInitializer(IEventBroadcaster eventBroadcaster, IAttributeDatabase attributeDatabase, bool applyStartingBuffs)
        {
            // The returned delegate binds the three extra arguments, leaving the signature that
            // EntityInitializer expects.
            return delegate(Entity<TEntity> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
            {
                Initializer(entity, attributes, entityBlueprint, eventBroadcaster, attributeDatabase, applyStartingBuffs);
            };
        }
        #endregion Methods
    }
}
