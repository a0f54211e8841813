/*
 * Runs the harvesting state of a harvester's state machine, with one shared instance serving every
 * harvester. Enter restarts the harvest clock, clears the retarget guard and registers the
 * harvester with its node; Exit clears the loaded and harvesting flags. Each tick, OnTickState
 * leaves a depleted node for idle, then HarvestResource counts elapsed time against
 * HarvestDuration and, while the harvester stands loaded at the node, moves resource into its
 * inventory, records the cargo type and switches to the returning state. TryMoveToBestResourceNode
 * then may send the harvester to a better node, at most once for each stay in the state.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Entities.Lookup;
using Carbon.Core.Events;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Physics;
using Carbon.Core.Physics.Q64;
using Carbon.Core.Properties;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Holds no per-harvester data: everything it reads or changes lives in the harvester's
    /// component and the payload, because one instance serves all harvesters.
    /// </summary>
    public sealed class HarvestingHarvestState : HarvestStateBase
    {
        #region Fields

        private static HarvestingHarvestState sInstance;

        #endregion

        #region Setup and Destroy

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HarvestingHarvestState Create()
        {
            // Built on the first call and reused after, so every Create returns the same object.
            if (sInstance == null)
                sInstance = new HarvestingHarvestState();

            return sInstance;
        }

        /// <summary>
        /// Private, so Create is the only way to get an instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private HarvestingHarvestState()
        {
        }

        #endregion

        #region State transitional Logic

        /// <summary>
        /// Returns true on every path, so a transition into this state never fails at Enter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Enter(HarvestStatePayload payload)
        {
            Entity<Sim> entity = payload.Harvester;
            // The harvester waits a full HarvestDuration before its first extraction: with a tick
            // delta of 0.25 and a HarvestDuration of 1, the fourth tick after Enter extracts.
            entity.As<HarvesterSimComponent>().ElapsedTime = Real.Zero;
            // It also clears the retarget guard, so each stay may retarget once.
            entity.As<HarvesterSimComponent>().ResourceNodeTypeIsDirty = false;

            // The check keeps a second Enter for the same node from calling EnterHarvester again,
            // and skips entities that are not resource nodes.
            if (IsHarvesterLoadedIntoNode(entity, payload.ResourceNode) == false && payload.ResourceNode.Has<ResourceNodeComponent<Sim>>())
            {
                payload.ResourceNode.As<ResourceNodeComponent<Sim>>().EnterHarvester(entity);
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Exit(HarvestStatePayload payload)
        {
            CancelHarvesting(payload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CancelHarvesting(HarvestStatePayload payload)
        {
            // CancelHarvester clears IsLoaded, so the harvester counts as off the node until
            // HarvestResource next tests it.
            payload.Harvester.As<IHarvester<Sim>>().CancelHarvester();
            HarvesterSimComponent harvesterComponent = payload.HarvesterComponent;

            // HarvestProcessor reports HarvestDuration while this flag is set and DropOffDuration
            // otherwise, so it is cleared on leaving.
            harvesterComponent.IsHarvestingNode = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool OnTickState(HarvestStatePayload payload)
        {
            // A node without a resource node component ends the tick with nothing done.
            if (payload.ResourceNode.As<ResourceNodeComponent<Sim>>() == null)
            {
                return false;
            }

            // A harvester sent to a node with nothing left stops there.
            if (payload.Component.CurrentResourceNode.As<ResourceNodeComponent<Sim>>().IsDepleted)
            {
                payload.Harvester.TryTransitionState(IdleHarvestState.Create(), payload);
                return false;
            }

            if (HarvestResource(payload))
                return false;

            // With moveEvenIfNodeIsAtCapacity set, this sends the harvester toward the closest
            // suitable node, or back to its own node when none is found, only while
            // ResourceNodeTypeIsDirty is clear, and then sets that flag. Because Enter clears it,
            // the move happens at most once per stay.
            if (TryMoveToBestResourceNode(payload, true))
                return true;

            Entity<Sim> resourceNodeEntity = payload.ResourceNode;
            ResourceNodeComponent<Sim> resourceNodeComponent = resourceNodeEntity.As<ResourceNodeComponent<Sim>>();
            
            HandleQueuingUpToTheNode(payload, resourceNodeEntity, resourceNodeComponent);
            
            return false;
        }
        #endregion

        #region State Specific Helper Methods

        /// <summary>
        /// True when the given node lists the harvester as loaded into it (assigned to it).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsHarvesterLoadedIntoNode(Entity<Sim> harvester, Entity<Sim> resourceNode)
        {
            // A node keeps the harvesters loaded into it among those assigned to it.
            ResourceNodeComponent<Sim> loadedNode = resourceNode.As<ResourceNodeComponent<Sim>>();

            // A null component, an entity that is no resource node, reads as not loaded.
            return loadedNode != null && loadedNode.AssignedHarvesters.Contains(harvester);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleQueuingUpToTheNode(HarvestStatePayload payload, Entity<Sim> resourceNodeEntity,
            ResourceNodeComponent<Sim> resourceNodeComponent)
        {
        }

        /// <summary>
        /// For each inventory type of the node's store, the first type the node supports, has ready
        /// and has stocked decides the tick: it either extracts or ends the tick. Types that fail
        /// these checks either end the tick or go on to the next type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool HarvestResource(HarvestStatePayload payload)
        {
            Entity<Sim> harvester = payload.Harvester;
            Entity<Sim> resourceNode = payload.ResourceNode;

            // A node without a position cannot be reached, so nothing is harvested.
            if (!resourceNode.TryGetComponent(out PositionComponent nodeHost))
                return false;

            var harvesterComponent = harvester.As<HarvesterSimComponent>();
            // Loaded needs both conditions: within MinInteractionDistance plus the base class's
            // margin, and listed among the node's assigned harvesters. It is written back each
            // tick, so it follows the harvester as it moves.
            harvesterComponent.IsLoaded = IsHarvesterCloseEnough(harvester, resourceNode, harvesterComponent.Attributes.MinInteractionDistance) && IsHarvesterLoadedIntoNode(harvester, resourceNode);

            IInventoryOwner<Sim> resourceNodeOwnerComponent = resourceNode.As<IInventoryOwner<Sim>>();
            Store<Sim> nodeStore = resourceNode.As<Store<Sim>>();

            // Looked up by the node's InventoryID, so a harvester with no inventory for that
            // resource gets null and every type is skipped below.
            Inventory harvesterInventory = StoreHelper<Sim>.GetInventoryForEntity(harvester, resourceNode.As<ResourceNodeComponent<Sim>>().InventoryID);
            // Read before extraction, so UpdateCargoType sees the cargo type as it was at the
            // start of this tick.
            InventoryAttributes currentCargoType = harvesterComponent.CurrentCargoType;

            if (nodeStore == null)
                return false;

            System.Collections.Generic.IReadOnlyList<InventoryAttributes> sortedTypes = nodeStore.InventoryManager.Inventories.Keys;
            

            bool isHarvesterSpawned = harvester.As<IHarvester<Sim>>().IsLoaded;

            // AssertHarvesterIsReadyToHarvestNode is Conditional on DEBUG, so this call is dropped
            // from other builds.
            if (isHarvesterSpawned)
                AssertHarvesterIsReadyToHarvestNode(payload);

            foreach (InventoryAttributes type in sortedTypes)
            {
                // The retarget guard (ResourceNodeTypeIsDirty) is not cleared here on each type
                // iteration: Enter clears it, so a stay retargets at most once and the move it
                // sets is not replaced every tick.
                
                InventoryAttributes resourceNodeType = type;

                // A type the node does not support, or a missing harvester inventory, moves on to
                // the next type.
                if (resourceNodeOwnerComponent.SupportsInventoryType(ref resourceNodeType) == false || harvesterInventory == null)
                    continue;

                 // Overlap tests whether the harvester stands at the node, within its reach. It
                 // decides whether the harvesting interval runs and whether IsHarvestingNode is set.
                bool overlaps = isHarvesterSpawned;

                var harvesterState = harvesterComponent.CurrentState;
                // check if the compatible inventory is ready to be extracted
                if (resourceNodeOwnerComponent.IsInventoryReady(ref resourceNodeType))
                {
                    // Check if extraction node has enough resources to extract
                    if (resourceNodeOwnerComponent.HasResources(ref resourceNodeType))
                    {
                        Inventory extractInventory = resourceNodeOwnerComponent.GetInventory(ref resourceNodeType);

                        // Asks for what the harvester still has room for; a cap of 10 holding 4
                        // asks for 6. If the node cannot give it, the tick ends without
                        // harvesting.
                        if (!extractInventory.CanTakeResource(type, harvesterInventory.ActiveCap - harvesterInventory.CurrentAmount))
                            return false;

                        // A harvester at the node that is in another state is switched into this
                        // one first and harvests from a later tick.
                        if (!(harvesterState is HarvestingHarvestState) && overlaps)
                        {
                            harvester.TryTransitionState(HarvestingHarvestState.Create(), payload);
                            return false;
                        }

                        // Away from the node the clock is held at zero, so counting starts only
                        // once the harvester is loaded.
                        if (!isHarvesterSpawned)
                            harvesterComponent.ElapsedTime = Real.Zero;

                        HarvesterAttributes harvestAttributes = harvesterComponent.Attributes;

                        // Unloaded, the interval is Real.MaxValue, which the just-zeroed
                        // ElapsedTime never reaches, so the check below ends the tick and only a
                        // loaded harvester extracts.
                        Real harvestInterval = overlaps ? harvestAttributes.HarvestDuration : Real.MaxValue;
                        
                        // With HarvestDuration 1 and a tick delta of 0.25, the tick at 0.75
                        // returns here and the tick at 1.0 goes on.
                        if (harvesterComponent.ElapsedTime < harvestInterval)
                            return false;

                        // The clock restarts after each extraction, so a loaded harvester extracts
                        // once every HarvestDuration.
                        if (harvesterComponent.ElapsedTime >= harvestInterval)
                            harvesterComponent.ElapsedTime = Real.Zero;

                        if (overlaps)
                            harvesterComponent.IsHarvestingNode = true;

                        // With room for 6 and a node holding 4, this moves 4.
                        ExtractFromResourceNode(harvester, harvesterInventory, resourceNode, resourceNodeType);

                        // Determine the cargo type based on what we just harvested
                        UpdateCargoType(payload, currentCargoType, resourceNodeType, harvester.As<Store<Sim>>());

                        // The check tests the cargo type, not how full the inventory is, so once a
                        // type is recorded the extraction that follows sends the harvester back.
                        if (IsHarvesterCargoReady(harvester, harvesterComponent))
                        {
                            harvesterComponent.IsHarvestingNode = false;
                            // Cleared before leaving, so the processor stops reporting
                            // HarvestDuration for this harvester.
                            harvester.TryTransitionState(ReturningHarvestState.Create(), payload);
                        }

                        return false;
                    }
                }

                // When the type is not ready or not stocked and the harvester is already in this
                // state, the tick ends here and retargeting is left to OnTickState.
                if (harvesterState is HarvestingHarvestState)
                    return false;

                // In another state, the harvester looks for a better node. Finding none sends it
                // back to its current node and ends the tick. Finding one only goes on to the next
                // type, and no move toward that node is set here.
                harvesterComponent.IsHarvestingNode = false;

                bool movedToBestNode = TryMoveToBestResourceNode(payload, false);

                if (!movedToBestNode)
                    return false;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsHarvesterCargoReady(Entity<Sim> harvester, HarvesterSimComponent harvesterComponent)
        {
            InventoryAttributes detectedInventory = harvesterComponent.CurrentCargoType;

            // Both None and Free count as no cargo; any other type means the harvester holds a
            // resource.
            return detectedInventory != InventoryAttributes.None && detectedInventory != InventoryAttributes.Free;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExtractFromResourceNode(Entity<Sim> harvester, Inventory harvesterInventory, 
            Entity<Sim> resourceNode, InventoryAttributes resourceNodeType)
        {
            harvester.As<IHarvester<Sim>>().StartHarvesting(resourceNode, resourceNodeType,
                depositInventory: harvesterInventory);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateCargoType(HarvestStatePayload payload, InventoryAttributes currentCargoType,
            InventoryAttributes newCargoType, Store<Sim> harvesterStore)
        {
            // We haven't detected any cargo type to harvest yet
            if (currentCargoType == InventoryAttributes.Free)
            {
                payload.HarvesterComponent.CurrentCargoType = newCargoType;
            }
        }
        
        /// <summary>
        /// Returns true only when moveEvenIfNodeIsAtCapacity is false and a suitable node is found.
        /// With it true the result is false, and the method's effect is the move it may set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryMoveToBestResourceNode(HarvestStatePayload payload, bool moveEvenIfNodeIsAtCapacity)
        {
            // Make sure to find a node that has the same cargo type that we are holding at the moment
            HarvesterSimComponent harvesterComponent = payload.HarvesterComponent;
            InventoryAttributes cargoType = harvesterComponent.CurrentCargoType;

            // A search radius of zero turns retargeting off.
            if (harvesterComponent.Attributes.ResourceNodeSearchRadius == Real.Zero)
                return false;

            Entity<Sim> bestResourceNode = HarvestTargetHelper.GetClosestBestResourceNode(payload.Harvester, harvesterComponent.Attributes.ResourceNodeSearchRadius, cargoType);

            // A plain search that finds nothing sends the harvester back to its current node.
            if (!bestResourceNode.IsAlive && !moveEvenIfNodeIsAtCapacity)
            {
                payload.SetToMoveAction(payload, harvesterComponent.CurrentResourceNode);
                return false;
            }

            if (!moveEvenIfNodeIsAtCapacity)
                return bestResourceNode.IsAlive;

            if (!bestResourceNode.IsAlive)
            {
                // A forced move with no node found falls back to the current node, so SetToMove
                // still gets a target.
                bestResourceNode = harvesterComponent.CurrentResourceNode;
            }

            // Transition to moveState only if we haven't done a setMove call before
            if (!harvesterComponent.ResourceNodeTypeIsDirty)
            {
                payload.SetToMoveAction(payload, bestResourceNode);
                
                if (!bestResourceNode.IsAlive)
                    bestResourceNode = harvesterComponent.CurrentResourceNode;

                // Set here and cleared by Enter, so later ticks of the same stay skip the move.
                harvesterComponent.ResourceNodeTypeIsDirty = true;
            }

            return false;
        }
        #endregion
        
        #region Base Implementation
        /// <summary>
        /// HarvestProcessor.TransitionState compares these types, so a transition into the state
        /// already held returns true without calling Enter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override System.Type GetType() => typeof(HarvestingHarvestState);

        #endregion

        #region Sim Validation

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private void AssertHarvesterIsReadyToHarvestNode(HarvestStatePayload payload)
        {
            Entity<Sim> entity = payload.Harvester;
            HarvesterSimComponent harvesterComponent = payload.HarvesterComponent;

            var harvester = entity.As<IHarvester<Sim>>();

            bool hasHost = IsHarvesterLoadedIntoNode(entity, harvesterComponent.CurrentResourceNode);
            // Only looked at when the node lists the harvester, so it checks that the node still
            // has its resource node component.
            bool isHostResourceNode = hasHost ? harvesterComponent.CurrentResourceNode.As<ResourceNodeComponent<Sim>>() != null : false;
            
            Debug.Assert(harvester != null, $"{entity} should have {nameof(IHarvester<Sim>)} interface");
            Debug.Assert(harvester.IsLoaded, $"The harvester should be loaded before it attempts to harvest a {nameof(ResourceNodeComponent<Sim>)}");
            Debug.Assert(hasHost, $"Currently, loaded state works only if the harvester is Parented in a sim hiearchy");
            Debug.Assert(isHostResourceNode, $"Loaded state only works with parented {nameof(ResourceNodeComponent<Sim>)}");
        }

        #endregion
    }
}
