/*
 * The harvester's return leg. On each tick it makes sure the harvester is heading to a live
 * drop-off. Once it is within interaction distance, it moves the whole cargo into the store of the
 * drop-off's commander. It then sends the harvester back to its node, or idles it when the node is
 * gone. If the delivery leaves the resource node depleted, the node is marked inactive, the
 * harvester leaves it, and every reference to the node and its targets on the harvester's
 * components is set to Invalid. The IsDroppingOff flag on the component records that a drop-off
 * has been chosen and movement started, and Exit clears it.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using static Carbon.Core.Log.LogCategories;

namespace Carbon.Simulation
{
    public sealed class ReturningHarvestState : HarvestStateBase
    {
        /// <summary>
        /// One instance is shared by all harvesters, so per-harvester data lives only in the
        /// payload's component.
        /// </summary>
        private static ReturningHarvestState sInstance;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReturningHarvestState Create()
        {
            if (sInstance == null)
            {
                sInstance = new ReturningHarvestState();
            }
            return sInstance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ReturningHarvestState() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Enter(HarvestStatePayload payload)
        {
            // Only the returning flag is set on entry. The drop-off is chosen on the first tick.
            payload.Component.IsReturning = true;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Exit(HarvestStatePayload payload)
        {
            // Clearing the flag makes a later return search for a drop-off again rather than reuse
            // the old target.
            ResetIsDroppingOffState(payload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetIsDroppingOffState(HarvestStatePayload payload)
        {
            payload.Component.IsDroppingOff = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool OnTickState(HarvestStatePayload payload)
        {
            // When no drop-off can be found, the tick ends here and reports true.
            if (!TryMoveToClosestValidDropOffEntity(payload))
            {
                return true;
            }

            // Delivery happens only after a drop-off has been chosen and the harvester is within
            // the component's MinInteractionDistance of it.
            if (payload.Component.IsDroppingOff && IsHarvesterCloseEnough(payload.Harvester, payload.Component.TargetDropOffEntity, payload.Component.Attributes.MinInteractionDistance))
            {
                // Cargo was dropped off at this time
                // Attempt to find another node to traverse
                DropOffCargo(payload, payload.Component.CurrentCargoType);
                // Movement is pointed back at the component's current node after the delivery.
                payload.SetToMoveAction(payload, payload.Component.CurrentNode);
                // Back to the node for more, or idle once the node is gone.
                payload.Harvester.TryTransitionState(payload.Component.CurrentNode.IsValid ? HarvestingHarvestState.Create() : IdleHarvestState.Create(), payload);
            }
            return payload.Component.IsDroppingOff;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DropOffCargo(HarvestStatePayload payload, InventoryAttributes cargoType)
        {
            //update dropoff inventory to transfer the cargo to the inventory
            Entity<Sim> dropOffEntity = payload.Component.CurrentNode;

            // Validate
            AssertHarvesterHasNonEmptyInventoryOfType(payload.Harvester, cargoType);

            // A dead drop-off gets no cargo, and the miss is only logged.
            if (dropOffEntity.IsAlive)
            {
                // The harvester's current node is cleared through the callback before the transfer
                // starts.
                payload.UpdateHarvesterCurrentNodeAction(payload.Harvester, Entity<Sim>.Invalid);
                // add designated inventory to drop off inventory
                // remove cargo from harvester
                Store<Sim> inventory = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(dropOffEntity).GetComponent<Store<Sim>>();
                // The cargo goes to the store of the commander that owns the drop-off, not to the
                // drop-off entity. Without that store or the harvester's inventory of this type,
                // the miss is only logged and the cargo type is left as it is.
                Inventory harvesterInventory = StoreHelper<Sim>.GetInventoryForEntity(payload.Harvester, cargoType);
                if (inventory == null || harvesterInventory == null)
                {
                    LogCategory(LogFilter.Debug, "Harvest", $"HC Harvester({payload.Harvester}) " +
                        $"has a drop off ({dropOffEntity}), but the drop off does not have a ResourceCollectionComponent..");
                }
                else
                {
                    // A delivery with no cargo type or no amount aborts before anything is moved.
                    if (cargoType == InventoryAttributes.None ||
                        harvesterInventory.CurrentAmount <= 0)
                    {
                        Abort("The current inventory of a harvester ({0}) is invalid", payload.Harvester);
                        return;
                    }
                    // Only a commander store that already holds an inventory of the cargo type
                    // receives it.
                    if (inventory.InventoryManager.ContainsInventory(cargoType))
                    {
                        // The full amount moves in one step, and the harvester's inventory is then
                        // set to zero, so nothing is delivered twice.
                        inventory.InventoryManager.GetInventory(cargoType).AddAmount(harvesterInventory.CurrentAmount);
                        LogCategory(LogFilter.Debug, "Harvest", $"HC Harvester({payload.Harvester}) " +
                            $"added {harvesterInventory.CurrentAmount} {cargoType} " +
                            $"to Drop Off({dropOffEntity}).. new count: {inventory.InventoryManager.GetInventory(cargoType).CurrentAmount}");

                        // clear harvester inventory
                        harvesterInventory.SetCurrentAmount(Real.Zero);
                    }
                    // This should not be possible since, it would require an inventory larger than the int.maxvalue to fail
                    else
                    {
                        Abort("Attempted to add {0} to inventory {1} of entity {2} but the addition exceeded the integer max value",
                            harvesterInventory.CurrentAmount, cargoType, dropOffEntity);
                        return;
                    }
                    // Cache nearest node
                    Entity<Sim> cachedClosestNode = payload.Component.CurrentResourceNode;
                    // Dont remove inventory from resource but do decrement current allocated and
                    // check and update node as depleted
                    ResourceNodeComponent<Sim> resourceNode = cachedClosestNode.GetComponent<ResourceNodeComponent<Sim>>();
                    // Depletion is checked after the transfer. A node counts as depleted when its
                    // count is 0 or less, which includes a node already marked inactive.
                    if (resourceNode != null && resourceNode.IsDepleted)
                    {
                        LogCategory(LogFilter.Debug, "Harvest", string.Format("HC Harvester({0}) added {1} {2} " +
                            "to Drop Off({3})", payload.Harvester, harvesterInventory.CurrentAmount, cargoType, dropOffEntity));

                        if (cargoType != InventoryAttributes.None)
                        {
                            // Marking the node inactive makes its count read as 0 from now on. The
                            // harvester is then taken off both its assigned and queued lists.
                            resourceNode.MarkNodeAsInactive();
                            // The harvester leaves the node, and the AI's harvesting lets go of it.
                            resourceNode.ExitHarvester(payload.Harvester);
                            // Listeners on the node are told that the resource nodes changed.
                            cachedClosestNode.SendEvent(new ResourceNodesUpdatedEvent(cachedClosestNode));

                            // void invalid references
                            payload.Component.ClosestResourceNode = Entity<Sim>.Invalid;
                            payload.Component.CurrentResourceNode = Entity<Sim>.Invalid;
                            payload.Component.TargetDropOffEntity = Entity<Sim>.Invalid;

                            // void invalid references in dependent components
                            HarvesterNodeProximityComponent proximity =
                                payload.Harvester.GetComponent<HarvesterNodeProximityComponent>();
                            // The proximity and movement components keep their own copies of the
                            // node and targets, so each is set to Invalid here as well.
                            proximity.NearestResourceNode = Entity<Sim>.Invalid;
                            HarvesterMovementComponent movement =
                                payload.Harvester.GetComponent<HarvesterMovementComponent>();
                            movement.HarvesterTargetFinderAttributesInstance.FinalTarget = Entity<Sim>.Invalid;
                            movement.HarvesterTargetFinderAttributesInstance.CurrentNode = Entity<Sim>.Invalid;
                            movement.HarvesterTargetFinderAttributesInstance.MovementTarget = Entity<Sim>.Invalid;
                            // Invalidate runs after the three targets are cleared.
                            movement.HarvesterTargetFinderAttributesInstance.Invalidate();

                            // add to dependent
                            payload.TriggerEventResponse(payload.Harvester,
                                HarvesterTriggerEventID.OnHarvestingNodeEnd,
                                resourceNode.InventoryID);
                        }
                        else
                        {
                            if (cachedClosestNode != null)
                            {
                                LogCategory(LogFilter.Debug, "Harvest", string.Format("HC Harvester({0}) added {1} {2} back" +
                                    "to Resource Node({3})", payload.Harvester, harvesterInventory.CurrentAmount, cargoType,
                                    cachedClosestNode));
                                // AddInventory adds nothing and returns false when the node lacks
                                // that inventory or the amount would pass its active cap.
                                if (!resourceNode.AddInventory(cargoType, harvesterInventory.CurrentAmount))
                                {
                                    Abort("Attempted to add {0} back to resource node {1} of ID {2} but the addition exceeded while the current node count" +
                                    "was {3} and the max was {4}");
                                }
                            }
                        }
                    }
                    // The cargo type is cleared only after the store and harvester inventory were
                    // both found and the transfer succeeded. An abort earlier returns before this
                    // line.
                    payload.Component.CurrentCargoType = InventoryAttributes.None;
                }
            }
            else
            {
                LogCategory(LogFilter.Debug, "HC Harvester({0}) ",
                    $"but the entity {payload.Harvester} does not have a NodeInventoryComponent");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Type GetType()
        {
            return typeof(ReturningHarvestState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryMoveToClosestValidDropOffEntity(HarvestStatePayload payload)
        {
            // A dead or not-alive target clears the flag, so a new drop-off is looked up on this
            // same tick.
            if (!payload.Component.TargetDropOffEntity.IsAlive || payload.Component.TargetDropOffEntity.IsEntityDead())
            {
                payload.Component.IsDroppingOff = false;
            }
            // While the flag is set and the target lives, the search is skipped and the harvester
            // keeps its current destination.
            if (!payload.Component.IsDroppingOff)
            {
                Entity<Sim> closestDropOff = HarvestTargetHelper.GetClosestDropOffEntity(payload.Harvester);
                if (closestDropOff == null)
                {
                    payload.TriggerEventResponse(payload.Harvester, HarvesterTriggerEventID.ResourceNodeNotFound,
                        payload.Component.CurrentCargoType);
                    return false;
                }
                // Set closest node target destination
                payload.Component.TargetDropOffEntity = closestDropOff;
                // The chosen drop-off becomes the harvester's current node. DropOffCargo later
                // reads it back from CurrentNode.
                payload.UpdateHarvesterCurrentNodeAction(
                                                                        payload.Harvester,
                                                                        closestDropOff);
                payload.SetToMoveAction(payload, closestDropOff);

                // Setting the flag last means later ticks only check distance, until the target
                // dies or Exit clears the flag.
                payload.Component.IsDroppingOff = true;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private void AssertHarvesterHasNonEmptyInventoryOfType(Entity<Sim> harvester,
            InventoryAttributes inventoryType)
        {
            Inventory harvesterInventory =
                StoreHelper<Sim>.GetInventoryForEntity(harvester, inventoryType);
            // This check is compiled only in DEBUG builds. Elsewhere the call and its inventory
            // lookup are removed.
            if (harvesterInventory == null)
            {
                Abort("Tried to drop off cargo ({1}) on harvester ({0}) with no harvester inventory component..",
                    harvester, inventoryType);
                return;
            }
            if (harvesterInventory.CurrentAmount <= 0)
            {
                Abort("Tried to drop off cargo ({1})  on harvester ({0}) with no current inventory..",
                    harvester, inventoryType);
                return;
            }
        }
    }
}
