/*
 * Picks resource nodes and drop-offs for harvesters and books harvesters onto the nodes' assigned
 * and queued lists. Shared static services are set by the first Initialize and cleared by the last
 * Shutdown, counted in sUsers. Node selection runs the harvester's nearby-node list through the
 * shared validator. Drop-off and swarm-target lookups go through the ResourceNodeComponent target
 * query of the harvester's current node or the chosen node.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using static Carbon.Core.Log.LogCategories;

namespace Carbon.Simulation
{
    public static class HarvestTargetHelper
    {
        private static HarvestReporter sHarvestReporter;
        private static SimRequirementValidator sValidator;

        /// <summary>
        /// The simulations of the process that use the helper: the first to initialize sets it,
        /// the last to shut down clears it.
        /// </summary>
        private static int sUsers;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize(HarvestReporter reporter, SimRequirementValidator validator)
        {
            // Worked example: the first simulation moves the count from 0 to 1 and stores the
            // services, and a second moves it to 2 and leaves them unchanged, so the second
            // caller's reporter and validator are never used.
            if (sUsers++ > 0)
            {
                return;
            }

            sHarvestReporter = reporter;
            sValidator = validator;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Shutdown()
        {
            // The services are cleared only when the count falls to zero. With two users, the
            // first Shutdown leaves the count at 1 and keeps them.
            if (--sUsers > 0)
            {
                return;
            }

            sHarvestReporter = null;
            sValidator = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Entity<Sim> GetClosestBestResourceNode(
            Entity<Sim> harvester,
            Real searchRadius,
            InventoryAttributes inventoryID,
            RequirementBase requirement = null)
        {
            // Invalid is the result when no nearby node passes the loop.
            Entity<Sim> bestResourceNode = Entity<Sim>.Invalid;

            // Get node attributes for the harvester
            HarvesterNodeProximityComponent nodeProximity = harvester.GetComponent<HarvesterNodeProximityComponent>();

            // for each right resource node, determine if it is further added to the queued or assigned
            // upon completion, harvester should be aligned to the designated node
            for (int i = 0; i < nodeProximity.NearbyResourceNodes.Count; ++i)
            {
                // failed to meet harvester requirements
                if (!sValidator.CheckListsSupport(harvester, nodeProximity.NearbyResourceNodes[i]))
                {
                    // A node the validator rejects is never queued or assigned.
                    continue;
                }

                // check if the same resource node is already selected
                ResourceNodeComponent<Sim> resourceNodeComponent =
                    nodeProximity.NearbyResourceNodes[i].GetComponent<ResourceNodeComponent<Sim>>();
                // A harvester already booked on this node keeps it, and no list changes.
                if (resourceNodeComponent.QueuedHarvesters.Contains(harvester) ||
                    resourceNodeComponent.AssignedHarvesters.Contains(harvester))
                {
                    bestResourceNode = nodeProximity.NearbyResourceNodes[i];
                    break;
                }

                // add the node as a possible queued select
                if (resourceNodeComponent.AssignedHarvesters.Count >= resourceNodeComponent.Attributes.MaxNumberOfHarvesters)
                {
                    // When the node is full, the harvester joins that node's queue and the search
                    // goes on. It can therefore end up queued on several full nodes in one pass.
                    // Example: with a maximum of 2 and 2 assigned, the harvester is queued here
                    // and the next node is tried.
                    resourceNodeComponent.QueuedHarvesters.Add(harvester);
                    continue;
                }

                // add as a possible direct select
                if (resourceNodeComponent.AssignedHarvesters.Count < resourceNodeComponent.Attributes.MaxNumberOfHarvesters)
                {
                    // This is reached only when the node has room. The harvester is assigned and
                    // the node chosen, so the assigned count rises by one.
                    resourceNodeComponent.AssignedHarvesters.Add(harvester);
                    bestResourceNode = nodeProximity.NearbyResourceNodes[i];
                    break;
                }
            }

            return bestResourceNode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsNodeDeadOrDepleted(Entity<Sim> resourceNode, InventoryAttributes inventoryID)
        {
            // This relies on the node component's count, which is 0 once the node is inactive or
            // has no store or inventory.
            return resourceNode.GetComponent<ResourceNodeComponent<Sim>>().CurrentListCount <= 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Entity<Sim> GetClosestDropOffEntity(Entity<Sim> harvester, RequirementBase requirement = null)
        {
            // Get node attributes for the harvester
            HarvesterMovementComponent movement =
                harvester.GetComponent<HarvesterMovementComponent>();
            HarvesterTargetFinderAttributes harvesterTargetFinderAttributes =
                movement.HarvesterTargetFinderAttributesInstance;

            // query world root for resource nodes
            HarvesterSimComponent harvesterInventory =
                harvester.GetComponent<HarvesterSimComponent>();
            // The current node's ClosestDropOff query yields its stored drop-off, or an empty list
            // when that drop-off is not valid.
            Collection<Target<Sim>> targets =
                harvesterInventory.CurrentResourceNode.GetComponent<
                    ResourceNodeComponent<Sim>>().GetTargets(
                QueryType.ClosestDropOff, harvester, harvesterInventory.CurrentResourceNode);
            // The query returns the node component's own target list, so element 0 is read here
            // before any other query on that node can clear it.
            if (targets.Count <= 0)
            {
                return Entity<Sim>.Invalid;
            }
            return targets[0].TargetEntity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FindResourceNode(Entity<Sim> harvester,
            HarvesterTargetFinderAttributes harvesterTargetFinderAttributes,
            Collection<Target<Sim>> targetScratchpad)
        {
            // The caller's resource requirements are copied onto the harvester's own target-finder
            // attributes before the search.
            harvester.GetComponent<HarvesterMovementComponent>()
                .HarvesterTargetFinderAttributesInstance.ResourceRequirements =
                harvesterTargetFinderAttributes.ResourceRequirements;
            Entity<Sim> bestResourceNode = GetClosestBestResourceNode(harvester, harvesterTargetFinderAttributes.SearchingRange,
                harvesterTargetFinderAttributes.ResourceTypeAccepted);

            if (!bestResourceNode.IsValid)
            {
                // The first pass queues the harvester on each full node it passes. On this second
                // pass, the first such node is met as already selected and is returned.
                Entity<Sim> expandedSearch = GetClosestBestResourceNode(harvester,
                    harvesterTargetFinderAttributes.SearchingRange * new Real(2), harvesterTargetFinderAttributes.ResourceTypeAccepted);
                // The node from the second pass is checked by the validator again, and the method
                // stops there when the check fails.
                if(!sValidator.CheckListsSupport(harvester, expandedSearch))
                {
                    return;
                }

                bestResourceNode = expandedSearch;
            }
            // The swarm-target query makes the chosen node the single entry in its target list.
            bestResourceNode.GetComponent<ResourceNodeComponent<Sim>>().GetTargets(
                QueryType.ClosestSwarmTarget, harvester, bestResourceNode);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FindDropOff(Entity<Sim> harvester,
            HarvesterTargetFinderAttributes harvesterTargetFinderAttributes,
            Collection<Target<Sim>> targetScratchpad)
        {
            // This uses the harvester's current node. The ClosestDropOff query leaves that node's
            // drop-off, if valid, as the single entry in its target list.
            Entity<Sim> bestResourceNode = harvester.GetComponent<HarvesterSimComponent>().CurrentResourceNode;
            bestResourceNode.GetComponent<ResourceNodeComponent<Sim>>().GetTargets(
                QueryType.ClosestDropOff, harvester, bestResourceNode);
        }
    }
}
