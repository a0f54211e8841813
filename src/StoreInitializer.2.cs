using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Components;
using Carbon.Core.Debugging;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Logging;
using Carbon.Network;

namespace Carbon.Simulation
{
    public static class StoreInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Initializer(Entity<Sim> entity,
                                        EntityBlueprintElement attributes,
                                        EntityBlueprint entityBlueprint,
                                        IEventBroadcaster eventBroadcaster)
        {
            var storeComp = entity.GetComponent<StoreComponent>();
            
            // We need to do this in a previous step as items might have dependencies among other items
            foreach (var storeData in storeComp.Storefront.Items)
            {
                storeData.Locked = storeData.UnlockCosts.Count > 0;
                if (storeComp.Attributes.LockAll)
                {
                    storeData.Locked = true;
                }
            }

            for (var i = storeComp.Storefront.Items.Count - 1; i >= 0; i--)
            {
                var storeData = storeComp.Storefront.Items[i];
                if (storeComp.Storefront.ItemWasRemoved[i] == false)
                {
                    storeComp.CreateEntity(i);
                    SimProtocol.StoreSetChangeCountCommand command;

#if CARBON_AUTHORITY
                    var sim = entity.Sim;
                    if (sim.Network.Enabled &&
                        sim.Network.IsServer)
                    {
                        sim.NetworkedEntityComponent.IsSynchronized = false;
                        command = (SimProtocol.StoreSetChangeCountCommand)sim.Network.SimNetwork.SimCommandPacketPool.Reserve(SimProtocol.StoreSetChangeCountType);
                        command.Change.EntityIndex = entity.UniqueID;
                        command.Change.ItemIndex = storeData.Item.UniqueID;
                        command.Change.Count = storeData.Count;
                        sim.EnqueueCommand(command);
                    }
#endif
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(IEventBroadcaster entityProcess)
        {
            return (entity, attributes, entityBlueprint) => Initializer(entity, attributes, entityBlueprint, entityProcess);
        }
    }
}
