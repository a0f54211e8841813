using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// One batch of a blueprint in a producer's queue: the invoices paid for it, its progress in
    /// raw fixed-point time, and the produced entities waiting to be placed once it is done.
    /// Items are pooled: take them through Reserve and hand them back through Release.
    /// </summary>
    public sealed class ProductionItem
    {
        /// <summary>
        /// Called when the item's entities are released for spawning, with the item's invoices,
        /// the producer and the entity process.
        /// </summary>
        public delegate void ReleaseForSpawningDelegate(Collection<InventoryInvoice<Sim>> invoices, Entity<Sim> owner, EntityProcess<Sim, SimCreationPayload> entityProcess);

        private static readonly StackPool<ProductionItem> sItemPool = new StackPool<ProductionItem>();

        public int ItemID;
        public EntityBlueprint Blueprint;
        public Tag QueueTag;
        public int Amount;
        public ReleaseForSpawningDelegate ReleaseForSpawning;

        /// <summary>
        /// The item taken as a tech on its owner's tree, when its blueprint produces a tech; the
        /// tech tree processor keeps it here when it is queued.
        /// </summary>
        public TechProduction TechProduction;
        public readonly Collection<InventoryInvoice<Sim>> Invoices = new Collection<InventoryInvoice<Sim>>();
        public readonly Collection<ProductionEntitySpawnPayload> SpawnPayloads = new Collection<ProductionEntitySpawnPayload>();

        /// <summary>
        /// The production time as a raw fixed-point value, and how much of it has passed.
        /// </summary>
        public long ProductionAmount;
        public long CurrentProductionTicks;

        public bool IsComplete
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return CurrentProductionTicks >= ProductionAmount; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ProductionItem Reserve(int itemID, EntityBlueprint blueprint, Tag queueTag, int amount, Real productionTime, ReleaseForSpawningDelegate releaseForSpawning)
        {
            ProductionItem item = sItemPool.Reserve();
            item.ItemID = itemID;
            item.Blueprint = blueprint;
            item.QueueTag = queueTag;
            item.Amount = amount;
            item.ProductionAmount = productionTime.RawValue;
            item.CurrentProductionTicks = 0;
            item.ReleaseForSpawning = releaseForSpawning;
            item.TechProduction = null;
            return item;
        }

        /// <summary>
        /// Returns the item to its pool; it must not be used afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            Blueprint = null;
            QueueTag = null;
            ReleaseForSpawning = null;
            TechProduction = null;
            Invoices.Clear();
            SpawnPayloads.Clear();
            sItemPool.Release(this);
        }

        /// <summary>
        /// Gives what was paid for the item back to the payers and lets the invoices go.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefundAndCancelAssociatedInvoice()
        {
            GameAttributes.RefundInvoices(Invoices);
            InventoryInvoice<Sim>.Release(Invoices);
        }

        /// <summary>
        /// The item's waiting spawn payloads in a pooled list of their own, returned when it is
        /// disposed; the item itself keeps none of them afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Collection<ProductionEntitySpawnPayload> BorrowedSpawnPayloads()
        {
            Collection<ProductionEntitySpawnPayload> borrowed = Collection<ProductionEntitySpawnPayload>.Reserve(SpawnPayloads.Count);
            borrowed.CopyFrom(SpawnPayloads);
            SpawnPayloads.Clear();
            return borrowed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            int checksum = ItemID;
            checksum ^= Amount;
            checksum ^= (int)CurrentProductionTicks;
            checksum ^= SpawnPayloads.Count;
            return checksum;
        }
    }
}
