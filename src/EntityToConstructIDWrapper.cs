/*
 * Immutable pair of an entity to construct and its construction ID, set once in the constructor;
 * changing either one means creating a new value.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using System;

namespace Carbon.Simulation
{
    public struct EntityToConstructIDWrapper
    {
        public readonly Entity<Sim> EntityToConstruct;
        public readonly UInt32 ConstructionID;

        public EntityToConstructIDWrapper(Entity<Sim> entityToConstruct, UInt32 constructionID)
        {
            EntityToConstruct = entityToConstruct;
            ConstructionID = constructionID;
        }
    }
}
