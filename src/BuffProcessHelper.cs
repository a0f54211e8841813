using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Delegates;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Logging;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A <see cref="BuffProcessHelper{TEntity}"/> calculates the effects of the buffs applied to an
    ///     entity and the one it is sitting on.
    /// <para />
    /// To do so efficiently, we walk downards (i.e. parent to child) recursively and gather all buffs
    ///     into a queue. On the way down, we merge duplicate buffs into one buff (aggregating stacks) so
    ///     we don't process duplicate buffs on the same node. A duplicate buff is defined as a buff
    ///     with the same definition. Once we process the buff on that entity, we can decrement its
    ///     duration, entirely remove it, or, if gaining inherited buffs, propogate it. Because we
    ///     descend recursively before starting any processing, we know the parent of the entity
    ///     before we start iterating over the buffs on the child. This not only allows us
    ///     to gain inherited buffs and determine buff c, but also allows us to retrieve entity
    ///     c, because the buffs have already been merged as they were descended down the spiral.
    /// <para />
    /// Merged buffs can still have their durations vary because of differences in the last frame in which
    ///     the buff was on that entity, so when propogating the buff to the leaf from without removing
    ///     it from the parent (and thereby losing the duration info,) we track the largest last frame as
    ///     well when merging, so that we can update the inherited buffs to the largest from the
    ///     parent.
    /// <para />
    /// To make the process a little bit more efficient (walking down the hierarchy spiral with a BFS,)
    ///     we organize the walk in stages of depth, and that way we can useful things like, root the
    ///     tree walk in each stage, rather than finding the root the the tree with a while loop for
    ///     each entity, allowing us to avoid having to count the depth of each tree to track when
    ///     we move to the next depth.
    /// </summary>
    public static class BuffProcessHelper<TEntity>
        where TEntity : EntityType
    {
        /// <summary>
        /// Maximum number of depth levels the buff walk visits. Entities whose depth reaches this
        /// value are not queued, so neither their subtree nor they are processed.
        /// </summary>
        public const int kMaxDepth = 3;

        /// <summary>
        /// Label checked by the single-system assertions in UnparentEntity and Reparent. It is
        /// built once per closed generic type from that type's name.
        /// </summary>
        private static readonly Name sEntityLabel =
            Name.GetName("[" + typeof(BuffProcessHelper<TEntity>).Name + "]");
        /// <summary>
        /// The scratchpad fields are shared by every caller of this closed generic type. Initialize
        /// must run before ProcessBuffs, and Shutdown sets them back to null.
        /// </summary>
        private static Collection<Entity<TEntity>> sEntityScratchpad;
        private static Collection<BuffModifiedAction> sBuffModificationScratchpad;
        private static Collection<BuffCalculatedPayload<TEntity>> sBuffCalculatedPayloadScratchpad;

        /// <summary>
        /// This delegate is cached so that Children.Traverse can be handed the same instance on
        /// every call instead of allocating a new one for each entity.
        /// </summary>
        private static Action<Entity<TEntity>> sOrganizeEntitiesByDepth;
        /// <summary>
        /// The key is the depth, from 0 to kMaxDepth - 1, and the value is the entities at that
        /// depth in the order they were visited. The lists are cleared after each processing frame
        /// but are kept for reuse.
        /// </summary>
        private static SortedCollection<int, Collection<Entity<TEntity>>> sDepthToEntitiesScratchpad;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize()
        {
            sEntityScratchpad = new Collection<Entity<TEntity>>();
            sBuffModificationScratchpad = new Collection<BuffModifiedAction>();
            sBuffCalculatedPayloadScratchpad = new Collection<BuffCalculatedPayload<TEntity>>();
            sDepthToEntitiesScratchpad = new SortedCollection<int, Collection<Entity<TEntity>>>();
            sOrganizeEntitiesByDepth = OrganizeEntitiesByDepth;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Shutdown()
        {
            // While the simulation is shutting down, entities are not released one by one. Only
            // the static references are dropped.
            if (!Sim.IsShuttingDown)
            {
                Entity<TEntity>[] entitiesWithBuffableComponents =
                    Sim.EntitySystem.GetEntities(BuffableComponent<TEntity>.kLabel);
                int entityCount = entitiesWithBuffableComponents.Length;
                Entity<TEntity> entity;
                for (int i = 0; i < entityCount; i++)
                {
                    entity = entitiesWithBuffableComponents[i];
                    ShutdownBuffableEntity(entity);
                }
            }

            // These are set to null after the entity loop because ShutdownBuffableEntity uses them
            // indirectly. Once they are null, ProcessBuffs must not run until Initialize is called
            // again.
            sEntityScratchpad = null;
            sBuffModificationScratchpad = null;
            sBuffCalculatedPayloadScratchpad = null;
            sDepthToEntitiesScratchpad = null;
            sOrganizeEntitiesByDepth = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownBuffableEntity(Entity<TEntity> entity)
        {
            BuffableComponent<TEntity> buffableComponent =
                entity.GetComponent<BuffableComponent<TEntity>>(BuffableComponent<TEntity>.kLabel);
            // A root entity must already have no buffs and no pending modifier stage. A child
            // entity is detached from its parent first, so that the parent's inherited modifiers
            // are removed before the children are released.
            Entity<TEntity> attachedTo = entity.Parent;
            if (attachedTo == null)
            {
                Assert.Fatal(buffableComponent.BuffBucket.Count <= 0,
                    "Entity {0} shutdown while it has a container full of buffs.", entity);
                Assert.Fatal(!buffableComponent.ModifiersModified,
                    "Entity {0} shutdown while it's in the ModifiersModified stage of the spiral.", entity);
            }
            else
            {
                // this will call unparent events internally, and also manage the removal of any inherited
                // buffs
                UnparentEntity(entity, buffableComponent, true);
            }

            // We're moving  _all_ the buffs, including attached inherited buffs, which is ok because we've already
            //  dealt with them.
            Entity<TEntity>[] buffsToRelease;
            int buffsToReleaseCount;
            // The attached list is copied first because UnparentEntityAtIndex removes entries from
            // Attached. Without the copy, the release loop further down would lose those
            // references.
            if (buffableComponent.Attached.Count > 0)
            {
                buffableComponent.Attached.CopyTo(out buffsToRelease);
                buffsToReleaseCount = buffsToRelease.Length;
            }
            else
            {
                buffsToRelease = null;
                buffsToReleaseCount = 0;
            }

            // Children are unparented from the end of the list backwards. RemoveAtFast can move
            // the last element into the removed slot, so walking backwards keeps every lower index
            // valid.
            for (int i = buffsToReleaseCount - 1; i >= 0; i--)
            {
                UnparentEntityAtIndex(i, buffableComponent.Attached[i].GetComponent<BuffableComponent<TEntity>>
                    (BuffableComponent<TEntity>.kLabel), buffableComponent, attachedTo != null);
            }

            // Entities are released only after all of them have been unparented, so no release
            // ever sees a child that is still attached.
            for (int i = 0; i < buffsToReleaseCount; i++)
            {
                EntityFactory.ReleaseEntity(buffsToRelease[i]);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UnparentEntity(Entity<TEntity> child, BuffableComponent<TEntity> childBuffableComponent,
                                           bool updateBucket)
        {
#pragma warning disable 168
            // If the label is null, the static state was never set up for this type, which the
            // message treats as a concurrent buff update.
            AssertFatal.NotNull(sEntityLabel, "Buff udpates can only happen in one system at a time.");
#pragma warning restore 168

            BuffableComponent<TEntity> buffParentComponent =
                child.Parent.GetComponent<BuffableComponent<TEntity>>(BuffableComponent<TEntity>.kLabel);
            int length = buffParentComponent.Attached.Count;
            // This is a linear search through the parent's attached list. If the child is not
            // found, the assertion after the loop fires.
            for (int i = 0; i < length; ++i)
            {
                if (buffParentComponent.Attached[i] == child)
                {
                    UnparentEntityAtIndex(i, childBuffableComponent, buffParentComponent, updateBucket);
                    return;
                }
            }
            Assert.Fatal(false, "Entity {0} could not be detatched because it could not be found on its parent {1}.",
                child, child.Parent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UnparentEntityAtIndex(int indexOfChild, BuffableComponent<TEntity> childBuffableComponent,
                                                  BuffableComponent<TEntity> parentBuffableComponent,
                                                  bool updateBucket)
        {
            // The loop runs backwards because RemoveBuffModifier may change the child's buff
            // bucket while it is being iterated.
            for (int i = childBuffableComponent.Count - 1; i >= 0; i--)
            {
                Buff<TEntity> buff = childBuffableComponent.BuffBucket[i];
                // Only buffs calculated against the parent's current staged version came from this
                // parent. Those are the only ones whose modifiers are withdrawn.
                if (buff.CalculatedModifyStackVersion == parentBuffableComponent.StagedModifyStackVersion)
                {
                    // The buffs here will be removed when they expire or are otherwise handled.
                    buff.GetModifier(parentBuffableComponent.Modifiers, childBuffableComponent.Entity.Parent);
                    parentBuffableComponent.Modifiers.RemoveBuffModifier(buff, updateBucket);
                }
            }

            int latestSeen = childBuffableComponent.LastSeenOnAttachedTo;
            // A LastSeenOnAttachedTo of 0 or less means the child never took buffs from this
            // parent, so the parent's modified frame is left as it is.
            if (latestSeen > 0)
            {
                parentBuffableComponent.SetBuffsLastModifiedFrame(false);
            }

            // The child is detached before its entry is removed from Attached, while indexOfChild
            // still points at it.
            childBuffableComponent.Detatch(childBuffableComponent.C);
            parentBuffableComponent.Attached.RemoveAtFast(indexOfChild);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ProcessBuffs(EntitySystem<TEntity> entitySystem, IEventBroadcaster eventBroadcaster,
                                        IConsistencyRecord consistencyRecord)
        {
            Collection<Entity<TEntity>> entityScratchpad = sEntityScratchpad;
            Collection<BuffCalculatedPayload<TEntity>> buffCalculatedPayloadScratchpad =
                sBuffCalculatedPayloadScratchpad;

            int currentDepth;
            // Requests and the depth organization run only on a frame for which buff processing
            // was requested. On any other frame this method only writes the consistency record.
            if (Sim.BuffProcessRequestedTime.Integer == Sim.Clock.FrameNow)
            {
                // We just finished processing _all_ requests (we could have done it as we processed
                //  crosstalk, but this way we avoid the 99% case where we still have buff add/remove
                //  requests in the next frame because they were initiated in this frame.)
                //  NOTE: we process all remove requests before any add requests. This is not a policy,
                //  but a side-effect of how the buff attributes are stored. This may change in future.
                if (Sim.BuffRequests.Count > 0)
                {
                    // The processed event is triggered before the requests are applied, so it
                    // reports the request list as it was received.
                    eventBroadcaster.TriggerExternalEvent(BuffRequestsProcessedEvent.GetEvent(Sim.BuffRequests));
                    ProcessModifyBuffRequestCollection(Sim.BuffRequests);
                }

                // Having finished processing requests, we are roughly half way through the Update()
                //  stages of buff processing. We organize a list of buffable entities to be processed in a
                //  depth-first manner in the Apply()
                // Buffable entities
                Entity<TEntity>[] buffableEntities = Sim.EntitySystem.GetEntities(BuffableComponent<TEntity>.kLabel);
                int entityCount = buffableEntities.Length;
                for (int entityIndex = 0; entityIndex < entityCount; entityIndex++)
                {
                    Entity<TEntity> entity = buffableEntities[entityIndex];

                    // DoneUpdate returning true means the entity is finished with buffs and is
                    // shut down here. Otherwise only parentless entities start a depth walk, and
                    // children are reached through their roots.
                    if (entity.GetComponent<BuffableComponent<TEntity>>(BuffableComponent<TEntity>.kLabel).
                            DoneUpdate(entitySystem))
                    {
                        ShutdownBuffableEntity(entity);
                    }
                    else
                    {
                        // NOTE(20May2016) The Update method implicitly organizes parent and child entities.
                        if (entity.Parent == null)
                        {
                            LogBuilder
                                .New("BuffDebug", LogType.kInfo)
                                .Param("Entity: ", entity)
                                .Message
                                .Fire();
                            
                            BuffProcessHelper<TEntity>.OrganizeEntitiesByDepth(entity);
                        }
                    }
                }

                // This check is compiled only in DEBUG builds. It verifies that every entity sits
                // in the list for its own CurrentDepth.
                AssertEntitiesDepth();

#pragma warning disable 168
                if (sDepthToEntitiesScratchpad.ContainsKey(0))
#pragma warning restore 168
                {
                    // We set the depth for roots in the _forward_ traversal of the spiral and process them in
                    //  the _reverse_ traversal, because we need to know which depth we're at before we start
                    //  walking along the tree and we also want to memoize and reverse the order due to the
                    //  nature of the processing. We had to skip calculating the depth of the
                    //  roots in the forward traversal, but we can do it now.
                    Collection<Entity<TEntity>> roots = sDepthToEntitiesScratchpad[0];
                    int rootCount = roots.Count;
                    for (int i = 0; i < rootCount; i++)
                    {
                        BuffableComponent<TEntity> buffableComponent =
                            roots[i].GetComponent<BuffableComponent<TEntity>>(BuffableComponent<TEntity>.kLabel);
                        // Roots are marked with the propagation sentinel instead of a real depth.
                        // ProcessRequest checks for the same value to decide whether to mark the
                        // modified frame.
                        buffableComponent.SetDepth((int)Fixed64.propagation);
                        buffableComponent.StagedPropogationDepth = (int)Fixed64.propagation;
                    }
                }
            }
            
            // The consistency record is written on every frame. The per-depth listing is written
            // only on processing frames, so that records can be compared frame by frame.
            if (consistencyRecord != null)
            {
                consistencyRecord.RecordLineF("Crosstalk");
                consistencyRecord.PushIndent();
                consistencyRecord.RecordLineF("Requests ({0}):", Sim.BuffRequests.Count);
                consistencyRecord.PushIndent();
                consistencyRecord.RecordLines(Sim.BuffRequests);
                consistencyRecord.PopIndent();
                consistencyRecord.RecordLineF("Buff Processed Frame: {0}", Sim.BuffProcessRequestedTime.Integer);
                consistencyRecord.RecordLineF("            Sim Frame: {0}", Sim.Clock.FrameNow);
                if (Sim.BuffProcessRequestedTime.Integer == Sim.Clock.FrameNow)
                {
                    consistencyRecord.PushIndent();
                    consistencyRecord.RecordLineF("Processed:");
                    consistencyRecord.PushIndent();
                    for (currentDepth = 0; currentDepth < kMaxDepth; currentDepth++)
                    {
                        if (sDepthToEntitiesScratchpad.ContainsKey(currentDepth))
                        {
                            Collection<Entity<TEntity>> entities = sDepthToEntitiesScratchpad[currentDepth];
                            for (int entityIndex = 0; entityIndex < entities.Count; ++entityIndex)
                            {
                                consistencyRecord.RecordLine();
                                consistencyRecord.RecordLine(entities[entityIndex]);
                            }
                        }
                    }
                    consistencyRecord.PopIndent();
                    consistencyRecord.PopIndent();
                }
            }

            // Processing runs only if the walk in this frame produced at least one depth list.
            if (Sim.BuffProcessRequestedTime.Integer == Sim.Clock.FrameNow && sDepthToEntitiesScratchpad.Count > 0)
            {
                // For an explanation of the organization method, please see
                //  the class summary above.

                // Phase 1: calculate modifiers and durations
                for (currentDepth = 0; currentDepth < kMaxDepth; currentDepth++)
                {
                    if (sDepthToEntitiesScratchpad.ContainsKey(currentDepth))
                    {
                        Collection<Entity<TEntity>> entities = sDepthToEntitiesScratchpad[currentDepth];
                        for (int entityIndex = 0; entityIndex < entities.Count; ++entityIndex)
                        {
                            CalculateBuffs(entities[entityIndex], eventBroadcaster, consistencyRecord);
                        }
                    }
                }

                // Phase 2: resolve

                // (entities are resolved deepest first, once their propogation has finished)
#pragma warning disable 168
                if (sDepthToEntitiesScratchpad.Count > 0)
#pragma warning restore 168
                {
                    // If something is about to be deleted, we might want to do something with it beforehand
                    //  (these weren't stored off in this manner previously for memory reasons, because
                    //  weren't available and available efficiently at the moment of buff removal. This
                    //  new scheme for buff processing enables a lot of optimizations.)
                    for (currentDepth = kMaxDepth - 1; currentDepth >= 0; currentDepth--)
                    {
                        if (!sDepthToEntitiesScratchpad.ContainsKey(currentDepth))
                        {
                            continue;
                        }
                        Collection<Entity<TEntity>> entities = sDepthToEntitiesScratchpad[currentDepth];
                        for (int entityIndex = 0; entityIndex < entities.Count; entityIndex++)
                        {
                            // The entities are copied into a scratchpad so that ResolveBuffs can use
                            // payload indices that refer to this list and not to the depth map.
                            entityScratchpad.Add(entities[entityIndex]);
                        }
                    }

                    ResolveBuffs(entityScratchpad, buffCalculatedPayloadScratchpad);

                    if (buffCalculatedPayloadScratchpad.Count > 0)
                    {
                        eventBroadcaster.BroadcastEvent(
                            BuffCalculatedEvent<TEntity>.GetEvent(buffCalculatedPayloadScratchpad));
                    }
                    // Both scratchpads are cleared after each use because they are shared static
                    // state.
                    buffCalculatedPayloadScratchpad.Clear();
                    entityScratchpad.Clear();
                }

                // The lists are cleared but the keys are kept, so the next frame reuses the same
                // collections.
                for (currentDepth = 0; currentDepth < kMaxDepth; currentDepth++)
                {
                    if (sDepthToEntitiesScratchpad.ContainsKey(currentDepth))
                    {
                        sDepthToEntitiesScratchpad[currentDepth].Clear();
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ProcessModifyBuffRequestCollection(Collection<ModifyBuffRequest<TEntity>> requestCollection)
        {
            int count = requestCollection.Count;
            for (int i = 0; i < count; i++)
            {
                ProcessRequest(requestCollection[i]);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ProcessRequest(ModifyBuffRequest<TEntity> request)
        {
            // A request may target a null or removed entity. Such requests are dropped without any
            // effect.
            BuffableComponent<TEntity> buffableComponent = request.EntityToBuff?.GetComponent<BuffableComponent<TEntity>>
                (BuffableComponent<TEntity>.kLabel);
            if (!Sim.IsShuttingDown && buffableComponent != null &&
                !buffableComponent.Disposed && !request.EntityToBuff.Removed)
            {
                // (buffs can't be processed until the buff is on the entity, which may not be applied until the middle
                // of the frame, once it finishes appearing, eg.)
                if (Sim.BuffProcessRequestedTime.Integer == Sim.Clock.FrameNow)
                {
                    // This only selects one buff key for diagnostic logging and does not change
                    // the processing.
                    bool love = false;
                    for (int i = 0; i < request.BuffsToApply.Count; ++i)
                    {
                        if (request.BuffsToApply[i].BuffKey == "BuffLove")
                        {
                            love = true;
                            break;
                        }
                    }

                    if (love)
                    {
                        LogBuilder
                            .New("BuffDebug", LogType.kInfo)
                            .Param("EntityToBuff", request.EntityToBuff)
                            .Param("Scalar", request.Scalar)
                            .Param("BuffModification", request.BuffModification)
                            .Param("Count", request.BuffsToApply.Count)
                            .Param("List", request.BuffsToApply)
                            .Message
                            .Fire();
                    }

                    switch (request.BuffModification)
                    {
                        case ModificationOperation.kAdd:
                            // Intentionally falling through
                        case ModificationOperation.kOverrideWeak:
                            // Only entities still marked with the propagation sentinel, meaning
                            // roots, record a modified frame when buffs are added.
                            if (buffableComponent.StagedPropogationDepth == (int)Fixed64.propagation)
                            {
                                buffableComponent.SetBuffsLastModifiedFrame(false);
                            }
                            
                            // Scalar repeats the whole buff list. For example, Scalar 2 with the
                            // list [A, B] stages A, B, A, B. A Scalar of 0 or less stages nothing.
                            for (int j = 0; j < request.Scalar; j++)
                            {
                                for (int i = 0; i < request.BuffsToApply.Count; i++)
                                {
                                    buffableComponent.StageAddBuff(request.BuffsToApply[i]
                                        .Instantiate(true));
                                }
                            }

                            AssertFatal.Equals(buffableComponent.StagedPropogationDepth, (int)Fixed64.propagation,
                                "Adding a buff when it is already queued to be added is not supported.");
                            // The stack count is limited by the fixed-point range, so the bucket
                            // must not grow past kMaxBuffs.
                            AssertFatal.True(buffableComponent.BuffBucket.Count <= BuffableComponent<TEntity>.kMaxBuffs,
                                "Exceeded the maximum number of buffs for the entity {0}. This exception occurs" +
                                " when adding one buff enough times to deplete the fixed 64 precision window" +
                                " available for tracking the number of stacks of a debuff that can be added at once.",
                                request.EntityToBuff);
                            break;
                        case ModificationOperation.kRemove:
                            for (int j = 0; j < request.Scalar; j++)
                            {
                                for (int i = 0; i < request.BuffsToApply.Count; i++)
                                {
                                    // Removal is staged the same way as addition, with one removal
                                    // per buff per repetition of Scalar.
                                    buffableComponent.StageRemoveBuff(request.BuffsToApply[i]
                                        .Instantiate(true));
                                }
                            }
                            
                            if (buffableComponent.StagedPropogationDepth == (int)Fixed64.propagation)
                            {
                                buffableComponent.SetBuffsLastModifiedFrame(false);
                            }

                            break;
                        case ModificationOperation.kSet:
                            // Intentionally falling through
                        case ModificationOperation.kOverrideStrong:
                            // Set and OverrideStrong replace the current state, so the frame
                            // stamps are updated before the bucket is reconciled.
                            buffableComponent.SetLastSeenOnAttachedToFrame(Sim.Clock.FrameNow, false);
                            buffableComponent.SetBuffsLastModifiedFrame(false);
                            if (buffableComponent.BuffBucket.Count > 0)
                            {
                                // The scratchpad is shared, so it is cleared before use. It
                                // collects in-place stack changes that are applied together once
                                // the loop ends.
                                sBuffModificationScratchpad.Clear();
                                int countAtStart = buffableComponent.BuffBucket.Count;
                                Collection<Buff<TEntity>> bucket = buffableComponent.BuffBucket;
                                for (int i = 0; i < countAtStart; i++)
                                {
                                    Buff<TEntity> buff = bucket[countAtStart - i - 1];

                                    // If a requested buff matches one already in the bucket, that
                                    // buff is updated in place, and it is removed from the request
                                    // so that it is not added again afterwards.
                                    int index = request.BuffsToApply.IndexOf(buff.Attributes);
                                    if (index >= 0)
                                    {
                                        // The stacks are the requested stacks times Scalar. For
                                        // example, 3 stacks with a Scalar of 2 gives 6.
                                        buff.Stacks = (Fixed64)request.BuffsToApply[index].Stacks * request.Scalar;
                                        if (request.BuffsToApply[index].BuffDuration == 0)
                                        {
                                            // A duration of 0 means the buff does not time out,
                                            // and the sentinel frame is used in place of an expiry
                                            // frame.
                                            buff.ExpirationFrame = Fixed64.seam;
                                        }
                                        else
                                        {
                                            // The duration is given in milliseconds and is
                                            // converted to whole seconds, rounded up, then added
                                            // to the current frame. For example, 1500 becomes 2,
                                            // so the buff expires at FrameNow + 2.
                                            buff.ExpirationFrame = Sim.Clock.FrameNow + Fixed.Ceiling(Fixed64
                                                .SafeDivide(request.BuffsToApply[index].BuffDuration, 1000));
                                        }
                                        // This removes the entry from the caller's request list
                                        // itself, so the request is changed by being processed.
                                        request.BuffsToApply.RemoveAtFast(index);

                                        string defaultModifierField = buff.BuffDefinition.DefaultModifierField;
                                        IFieldModifier defaultModifier = buff.GetDefaultModifier();
                                        defaultModifier.SetFieldAsFixed(defaultModifierField, buff.Stacks);
                                        defaultModifier.Canonicalize();
                                        defaultModifier.AssertCanonicalizationState(true);
                                        sBuffModificationScratchpad.Add(new BuffModifiedAction
                                        {
                                            Index = countAtStart - i - 1,
                                            Modifier = defaultModifier,
                                            Modification = ModificationOperation.kSet
                                        });
                                    }
                                    else
                                    {
                                        // untracked, remove
                                        // (if the removal is part of propagating the buff to the entity, we want to
                                        // count it as having modified it)
                                        if (buff.Inherited)
                                        {
                                            buffableComponent.SetBuffsLastModifiedFrame(false);
                                        }
                                        
                                        // Buffs not named in the request are removed, which makes
                                        // the bucket match the request.
                                        buffableComponent.RemoveBuff(buff, true);
                                    }
                                }

                                buffableComponent.ApplyBuffModifications(sBuffModificationScratchpad, false, null);
                            }

                            // note: handles both the case where we found some stuff to modify, and the other case
                            // below (loop will not execute if nothing found)
                            for (int i = 0; i < request.Scalar; i++)
                            {
                                for (int j = 0; j < request.BuffsToApply.Count; j++)
                                {
                                    buffableComponent.StageAddBuff(request.BuffsToApply[j].Instantiate(true));
                                }
                            }
                            break;
                        default:
                            AssertFatal.True(false, "Unhandled modification {0}", request.BuffModification);
                            break;
                    }
                    // The staged buff set has changed, so its hash codes are marked to be
                    // recomputed.
                    buffableComponent.RevalidateStagedBuffHashCodes = true;
                }
            }
            else
            {
                // The entity tried to be buffed after deactivation, and will not be in the spiral.
            }
        }

        /// <summary>
        /// Informs the buff system to propagate buffs to leaf nodes. This is not ownership, the
        /// buffs are not added to the child node when reparented.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Reparent(Entity<TEntity> child, Entity<TEntity> newParent)
        {
            BuffableComponent<TEntity> childBuffableComponent =
                child.GetComponent<BuffableComponent<TEntity>>(BuffableComponent<TEntity>.kLabel);
            BuffableComponent<TEntity> newParentComponent =
                newParent.GetComponent<BuffableComponent<TEntity>>(BuffableComponent<TEntity>.kLabel);

            // If the entity being buffed has been removed,
            // we do not attempt to update its relationship in the buff spiral.
            if (!child.Removed)
            {
                if (child.Parent != null)
                {
                    UnparentEntity(child, childBuffableComponent, true);
                }

                int length = newParentComponent.Attached.Count;
                for (int i = 0; i < length; i++)
                {
                    Entity<TEntity> entityToBuff = newParentComponent.Attached[i];
                    BuffableComponent<TEntity> buffableComponentToBuff =
                        entityToBuff.GetComponent<BuffableComponent<TEntity>>(BuffableComponent<TEntity>.kLabel);
                    buffableComponentToBuff.SetBuffsLastModifiedFrame();
                }
#pragma warning disable 168
                AssertFatal.NotNull(sEntityLabel, "Buff udpates can only happen in one system at a time.");
#pragma warning restore 168
                childBuffableComponent.Entity.Attach(newParent);
                newParentComponent.Attached.Add(child);
                // The child takes the parent's last modified frame as the point it was last seen
                // on the parent, which is later used to decide whether inherited buffs need
                // updating.
                childBuffableComponent.LastSeenOnAttachedTo = newParentComponent.BuffsLastModifiedFrame;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OrganizeEntitiesByDepth(Entity<TEntity> entity)
        {
            BuffableComponent<TEntity> buffableComponent =
                entity.GetComponent<BuffableComponent<TEntity>>(BuffableComponent<TEntity>.kLabel);
            // Depth is the parent's depth plus 1, and 0 for a root. For example, a grandchild of a
            // root gets depth 2.
            buffableComponent.SetDepth(buffableComponent.Entity.Parent?.GetComponent<BuffableComponent<TEntity>>
                (BuffableComponent<TEntity>.kLabel).CurrentDepth + 1 ?? 0);
            // An entity whose depth is kMaxDepth or more is skipped, and so are its children.
            if (buffableComponent.CurrentDepth < kMaxDepth)
            {
                buffableComponent.StagedPropogationDepth = buffableComponent.CurrentDepth;

                if (!sDepthToEntitiesScratchpad.ContainsKey(buffableComponent.CurrentDepth))
                {
                    sDepthToEntitiesScratchpad[buffableComponent.CurrentDepth] = new Collection<Entity<TEntity>>();
                }

                sDepthToEntitiesScratchpad[buffableComponent.CurrentDepth].Add(entity);
                // The recursion goes through the cached delegate, so every entity in the subtree
                // is bucketed before any buff is processed.
                buffableComponent.Children.Traverse(sOrganizeEntitiesByDepth);
            }
        }

        /// <summary>
        /// Calculates the buffs on a given entity.
        /// </summary>
        /// <param name="entity"> The entity to calculate the buffs of. </param>
        /// <param name="eventBroadcaster"> The event stream to broadcast it on. </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CalculateBuffs(Entity<TEntity> entity, IEventBroadcaster eventBroadcaster,
                                          IConsistencyRecord consistencyRecord)
        {
            BuffableComponent<TEntity> buffComponent =
                entity.GetComponent<BuffableComponent<TEntity>>(BuffableComponent<TEntity>.kLabel);

            // Each entity at a depth has its parent at a depth of 1 less. For example, when we
            //  handle a single root component, its children are always in the next slot, because they
            //  belong only to one root. When those roots have descended and propogated to the next
            //  level, that's when the collision occurs: adjacent parents both contribute to the total
            //  stacks of the child buff, and we see _that_ buff on the _children_ of the children at
            //  that depth.
            if (buffComponent.StagedPropogationDepth-- > 0)
            {
                BuffPropogator<TEntity>.PropogateUnchangedBuffsWithoutVersioning(entity);
            }

            buffComponent.ApplyBuffModifications(entity, consistencyRecord);

            // Buff parents are refreshed after the modifications are applied, so they reflect the
            // final bucket.
            buffComponent.RefreshBuffParents(entity);

            // At this point, the effect time remaining has been determined, and
            //  all that's left is to broadcast them.
            for (int i = 0; i < buffComponent.Count; ++i)
            {
                Buff<TEntity> buff = buffComponent.BuffBucket[i];
                // Only buffs that have a timed effect produce a payload.
                if (buff.BuffDefinition.TimedEffectType != KeywordDefinition.kBlank)
                {
                    sBuffCalculatedPayloadScratchpad.Add(new BuffCalculatedPayload<TEntity>(buff,
                        (int)Fixed.Ceiling(Fixed64.SafeMul(
                            buff.ExpirationFrame > Sim.Clock.FrameNow
                                ? buff.ExpirationFrame - Sim.Clock.FrameNow
                                : 0, 1000)),
                        entity));
                }
            }

            // An event is broadcast for every entity, even when it has no payloads.
            eventBroadcaster.BroadcastEvent(BuffCalculatedEvent<TEntity>.GetEvent(sBuffCalculatedPayloadScratchpad));
            sBuffCalculatedPayloadScratchpad.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResolveBuffs(Collection<Entity<TEntity>> entityScratchpad,
                                         Collection<BuffCalculatedPayload<TEntity>> buffPayloadScratchpad)
        {
            // Nothing is resolved during shutdown, so no events are raised while entities are
            // being torn down.
            if (!Sim.IsShuttingDown)
            {
                // The _only_ way an entity will get bucket updates at this time is if it has
                //  been the target of a reparent or a buff request. If it has not, then it has
                //  no nodes with updated modifiers in its entire subtree, and we can prune
                //  the whole subtree (_except_ for the onLost events being broadcasted over
                //  the subtree in the correct prescribed resolution order, which should be reviewed.)
                for (int entityIndex = 0; entityIndex < entityScratchpad.Count; entityIndex++)
                {
                    Entity<TEntity> entity = entityScratchpad[entityIndex];
                    BuffableComponent<TEntity> buffComponent =
                        entity.GetComponent<BuffableComponent<TEntity>>(BuffableComponent<TEntity>.kLabel);
                    // Entities whose modifiers did not change are skipped completely.
                    if (buffComponent.ModifiersModified)
                    {
                        // This flag only controls diagnostic logging for one buff key. It has no
                        // effect on how buffs are resolved.
                        var love = false;
                        for (int i = 0; i < buffComponent.Count; ++i)
                        {
                            var buff = buffComponent.BuffBucket[i];
                            if (buff.BuffKey != "BuffLove")
                            {
                                continue;
                            }

                            var attributes = buff.Attributes;
                            for (int j = 0; j < attributes.Count; ++j)
                            {
                                var modifier = attributes[j];
                                if (modifier.ModifierMethod == ModificationOperation.kAdd && modifier.DefaultModifierField == "Mood")
                                {
                                    if (modifier.DefaultValue <= Fixed64.OneTenth)
                                    {
                                        love = true;
                                    }

                                    break;
                                }
                            }
                            
                            if (love)
                            {
                                break;
                            }
                        }

                        if (love)
                        {
                            LogBuilder
                                .New("BuffDebug", LogType.kInfo)
                                .Param("Entity", buffComponent.Entity.Name)
                                .Param("Count", buffComponent.Modifiers.Count)
                                .Message
                                .Fire();

                            for (int i = 0; i < buffComponent.Modifiers.Count; i++)
                            {
                                BuffModifier<TEntity> buffModifier = buffComponent.Modifiers[i];
                                LogBuilder
                                    .New("BuffDebug", LogType.kInfo)
                                    .Param("Entity", buffComponent.Entity.Name)
                                    .Param("Modifier", buffModifier)
                                    .Message
                                    .Fire();
                            }
                        }

                        // The updates to the modifiers in this node are complete, no harm no foul, time to write out the
                        //  results in the form of buff changes. The modifers map 1:1 to buffs, and set the total buff
                        //  with the combined effect of stacking from different parents. A bit of extra logic is needed to
                        //  track and manage whether buffs are new and need to be broadcast, changed, or if they are going
                        //  away.
                        for (int i = 0; i < buffComponent.Modifiers.Count; i++)
                        {
                            BuffModifier<TEntity> buffModifier = buffComponent.Modifiers[i];
                            Entity<TEntity> definingCarrier = buffModifier.ModificationSourceEntity;

                            // Removals produce a zero-duration payload. An update-and-remove is
                            // reported here only while the entity still exists.
                            if (buffModifier.State == BuffModificationState.kRemoval ||
                                buffModifier.ModificationState == BuffModificationState.kUpdateAndRemoval)
                            {
                                if (buffModifier.ModificationState == BuffModificationState.kRemoval ||
                                    !entity.Removed)
                                {
                                    buffPayloadScratchpad.Add(new BuffCalculatedPayload<TEntity>(buffModifier.Buff, 0
                                        , 0, buffModifier.State == BuffModificationState.kUpdateAndRemoval,
                                        entityIndex, definingCarrier, buffModifier.RemovalSourceEntity));
                                }
                            }

                            // Additions and modifications produce a full payload. An
                            // update-and-remove on an entity that has been removed is reported
                            // here instead of in the branch above.
                            if (buffModifier.State == BuffModificationState.kModification ||
                                buffModifier.State == BuffModificationState.kAddition ||
                                (buffModifier.ModificationState == BuffModificationState.kUpdateAndRemoval &&
                                 entity.Removed))
                            {
                                // Since at least on element changed in the buff (as indicated by its
                                //  BuffModificationState), if the datashape is incorrect, we can be sure that
                                //  it changed, in which case we can infer that the lifetime of the buff has ended and
                                //  it cannot be safely modified: we can only remove it.
                                // (udpate: or just ignore it since we're going to delete it all anyway)
                                int iterations = buffModifier.Modifier.Node.LengthFast;
                                // A buff modifier is expected to have at least 7 fields. The check
                                // is only local and does not stop processing.
                                Assert.Local(iterations >= 7,
                                        "Buff field corruption detected: only {0} fields were found in {1}", iterations,
                                        buffModifier.Modifier);

                                BuffCalculatedPayload<TEntity> buffCalculatedPayload = new BuffCalculatedPayload<TEntity>
                                {
                                    BuffDefinedBy_B = definingCarrier,
                                    EntityIndex_C = entityIndex,
                                    BuffListIndex_C = buffComponent.BuffBucket.IndexOf(buffModifier.Buff),
                                    RemovalAddedInModifiedFrame =
                                        buffModifier.State == BuffModificationState.kUpdateAndRemoval,
                                    State = buffModifier.State,
                                    RemovalSourceEntity = buffModifier.RemovalSourceEntity,
                                    TotalBuffAttributes = buffModifier.Buff.Attributes // Buff (dynamically computed)
                                };

                                buffPayloadScratchpad.Add(buffCalculatedPayload);
                            }

                            // Modifiers in the kNone state are only reported and never applied.
                            if (buffModifier.State != BuffModificationState.kNone)
                            {
                                buffComponent.ApplyBuffModification(buffModifier);
                            }
                        }
                        // All modifiers are cleared after resolution, so the next frame starts
                        // from an empty list.
                        buffComponent.Modifiers.Clear(true);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private static void AssertEntitiesDepth()
        {
            // This loop counts map entries and not entity depths. The check holds only when the
            // depth keys run from 0 with no gaps, because the position of an entry is compared
            // with CurrentDepth.
            int entityCount = sDepthToEntitiesScratchpad.Count;
            for (int entityIndex = 0; entityIndex < entityCount;entityIndex++)
            {
                Collection<Entity<TEntity>> entities =
                    sDepthToEntitiesScratchpad.GetValueAtIndex(entityIndex);
                var entitiesCount = entities.Count;
                for (int entityArrayIndex = 0; entityArrayIndex < entitiesCount; entityArrayIndex++)
                {
                    Entity<TEntity> entity = entities[entityArrayIndex];
                    AssertFatal.True(entity.GetComponent<BuffableComponent<TEntity>>
                        (BuffableComponent<TEntity>.kLabel).CurrentDepth == entityIndex,
                        "Entity {0} is at the wrong depth for its iteration", entity);
                }
            }
        }
    }
}
