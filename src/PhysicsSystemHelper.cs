using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Grid;
using Carbon.Physics;

namespace Carbon.Simulation
{
    /// <summary>
    /// Holds one member's index within a group together with the group's size. Both values are
    /// fixed once constructed.
    /// </summary>
    public struct GroupState
    {
        public readonly int MemberIndex;
        public readonly int Size;

        /// <summary>
        /// No group: a member index no group hands out.
        /// </summary>
        public static readonly GroupState Invalid = new GroupState(-1, 0);

        public GroupState(int memberIndex, int size)
        {
            this.MemberIndex = memberIndex;
            this.Size = size;
        }
    }

    public static partial class ActivationGroupHelper
    {
        /// <summary>
        /// Returns true only when the entities already share an activation group, and they are then
        /// added to it. Otherwise the owner comes from the individual-group path and the result is
        /// false.
        /// </summary>
        public static bool CreateActivationGroup(Collection<Entity<Sim>> entities, EntitySystem<Sim> entitySystem,
            out Entity<Sim> activationGroupOwner)
        {
            ActivationGroupComponent activationGroup;
            // The owner out parameter is assigned inside the call, so it already holds the common
            // group owner when the check runs.
            if (PhysicsSystemHelper.GetActivationGroup(activationGroupOwner = GetCommonActivationGroup(entities), out activationGroup))
            {
                AddToActivationGroup(activationGroupOwner, entities);
                return true;
            }

            bool addedIndividualActivationGroupNodes;
            if (AddOrRetrieveIndividualActivationGroup(entities, entitySystem,
                out activationGroupOwner, out addedIndividualActivationGroupNodes))
                ProcessIndividualActivationGroups(entities, activationGroupOwner, addedIndividualActivationGroupNodes);

            return false;
        }

    }
}
