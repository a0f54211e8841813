namespace Carbon.Simulation
{
    using System;
    using System.Runtime.CompilerServices;
    using Carbon.Core.Entities;
    using Carbon.Core.Numerics.Q64;

    /// <summary>
    /// Executes an action to start a building of a structure.
    /// </summary>
    public struct EnqueueConstructionRequest : IEquatable<EnqueueConstructionRequest>
    {
        /// <summary>
        /// The construction ID.
        /// </summary>
        public readonly uint ConstructionID;

        /// <summary>
        /// The constructor entity.
        /// </summary>
        public readonly Entity<Sim> Constructor;

        /// <summary>
        /// The blueprint used for construction.
        /// </summary>
        public readonly EntityBlueprint BlueprintToConstruct;

        /// <summary>
        /// The target position the structure should be built on.
        /// </summary>
        public readonly Vector3 Position;

        /// <summary>
        /// Initializes a new request for enqueuing constructions.
        /// </summary>
        /// <param name="constructionID">The construction ID.</param>
        /// <param name="constructor">The constructor.</param>
        /// <param name="blueprintToConstruct">The blueprint of the structure to construct.</param>
        /// <param name="position">The target position the structure should be built on.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EnqueueConstructionRequest(uint constructionID, Entity<Sim> constructor, EntityBlueprint blueprintToConstruct, Vector3 position)
        {
            ConstructionID = constructionID;
            Constructor = constructor;
            BlueprintToConstruct = blueprintToConstruct;
            Position = position;
        }

        /// <summary>
        /// overrides implementation of the IEquatable interface to compare whether the constructors are the same
        /// </summary>
        /// <param name="other">the request that we are comparing to</param>
        /// <returns>true if the requests are equivalent</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(EnqueueConstructionRequest other)
        {
            // Requests are equal by construction ID, constructor ID and blueprint ID; Position is
            // ignored.
            bool result = object.Equals(ConstructionID, other.ConstructionID) &&
                          object.Equals(Constructor.ID, other.Constructor.ID) &&
                          object.Equals(BlueprintToConstruct.ID, other.BlueprintToConstruct.ID);
            return result;
        }

        /// <summary>
        /// overrides standard object equals to compare whether the object is a EnqueueConstructionRequest
        /// that has the same constructor
        /// </summary>
        /// <param name="obj">the object that we are comparing to</param>
        /// <returns>true if the objects are equivalent</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            if (obj is EnqueueConstructionRequest)
            {
                EnqueueConstructionRequest constructReq = (EnqueueConstructionRequest) obj;
                return this.Equals(constructReq);
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // The hash uses only ConstructionID, which keeps it consistent with Equals.
            return ConstructionID.GetHashCode();
        }
    }
}
