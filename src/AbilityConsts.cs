using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Overall outcome of an ability order across all of its targets, reported through
    /// AbilityOrderFulfilledDelegate.
    /// </summary>
    public enum AbilityOrderFulfillmentStatus
    {
        None,
        Invalidated,          // An invalidated order is one that we can no longer complete because our target(s) are no longer targetable
        Interrupted,          // An interrupted order is one we cancelled due to some user or game logic.
        /// <summary>
        /// A single success among many targets is enough for this status, even if every other
        /// target failed.
        /// </summary>
        AnySuccess,           // When at least one ability between all the targets succeeds, we consider the load a success
        AllFailure            // If all targets failed to complete their ability we have a full failure
    }

    /// <summary> AbilityOrderFulfilledDelegate object used to notify subscribers whether or not a given ability Order was completed.  </summary>
    /// <remarks> This ability is executed for all targets simultaneously and a notification of failure or success will be emitted
    /// for any target that resolves its actions. This means that an ability order will have many success/fail
    /// events resulting from a single / simultaneous order assuming that order returns command goal confirmation.</remarks>
    public delegate void AbilityOrderFulfilledDelegate(AbilityOrderFulfillmentStatus fulfillmentStatus, AbilityAttributes ability);
}
