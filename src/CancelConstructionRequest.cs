namespace Carbon.Simulation
{
    using System;
    using System.Runtime.CompilerServices;
    using Carbon.Core.Entities;

    /// <summary>
    /// Executes a cancel request for an entity during construction.
    /// </summary>
    public struct CancelConstructionRequest : IEquatable<CancelConstructionRequest>
    {
        public Entity<Sim> Constructor;
        public Entity<Sim> EntityInConstruction;

        /// <summary>
        /// Initializes a new request for cancelling constructions.
        /// </summary>
        /// <param name="constructor">The constructor.</param>
        /// <param name="entityInConstruction">The structure being constructed.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CancelConstructionRequest(Entity<Sim> constructor, Entity<Sim> entityInConstruction)
        {
            Constructor = constructor;
            EntityInConstruction = entityInConstruction;
        }

        /// <summary>
        /// overrides implementation of the IEquatable interface to compare whether the constructors are the same
        /// </summary>
        /// <param name="other">the request that we are comparing to</param>
        /// <returns>true if the requests are equivalent</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(CancelConstructionRequest other)
        {
            // Two requests are equal when both the constructor ID and the entity-in-construction
            // ID match.
            bool result = object.Equals(Constructor.ID, other.Constructor.ID) &&
                          object.Equals(EntityInConstruction.ID, other.EntityInConstruction.ID);
            return result;
        }

        /// <summary>
        /// overrides standard object equals to compare whether the object is a CancelConstructionRequest
        /// that has the same constructor
        /// </summary>
        /// <param name="obj">the object that we are comparing to</param>
        /// <returns>true if the objects are equivalent</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            if (obj is CancelConstructionRequest)
            {
                CancelConstructionRequest constructReq = (CancelConstructionRequest) obj;
                return this.Equals(constructReq);
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // Only the constructor is hashed. Requests that are equal share a constructor and so
            // share a hash, which keeps the hash consistent with Equals; different constructions
            // by one constructor collide.
            return Constructor.GetHashCode();
        }
    }
}
