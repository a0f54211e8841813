using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A production taken as a tech (TechTreeProcessor's production-lock handlers): the item a
    /// producer makes, the tech its blueprint produces (ProduceTechAttributes), its producer and
    /// the producer's commander. A queued item keeps it (ProductionItem.TechProduction), so its
    /// start and its cancel find the same one.
    /// </summary>
    public sealed class TechProduction
    {
        public readonly int ItemID;
        public readonly EntityBlueprint Blueprint;
        public readonly TechAttributes Tech;
        public readonly Entity<Sim> ProducerProxy;
        public readonly Entity<Sim> Commander;

        /// <summary>
        /// A fake production stands for a lock only.
        /// </summary>
        public bool isFake;

        /// <summary>
        /// A primary production locks its tech on the owner's tree from the moment it is queued.
        /// </summary>
        public bool isPrimary;

        private ProductionItem mItem;
        private readonly KVContainer mValues = new KVContainer();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TechProduction(int itemID, EntityBlueprint blueprint, TechAttributes tech, Entity<Sim> producer, Entity<Sim> commander)
        {
            ItemID = itemID;
            Blueprint = blueprint;
            Tech = tech;
            ProducerProxy = producer;
            Commander = commander;
        }

        /// <summary>
        /// The producer's queued item of the ID keeps the production.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Keep(Entity<Sim> producer, Tag queueTag, TechProduction techProduction)
        {
            ProductionItem item = FindItem(producer, queueTag, techProduction.ItemID);
            if (item != null)
            {
                item.TechProduction = techProduction;
                techProduction.mItem = item;
            }
        }

        /// <summary>
        /// The production the producer's queued item of the ID keeps; null when it keeps none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TechProduction Find(Entity<Sim> producer, Tag queueTag, int itemID)
        {
            return FindItem(producer, queueTag, itemID)?.TechProduction;
        }

        /// <summary>
        /// The production's values for the host: its item, tech, producer, commander and whether
        /// it is primary (and what the handlers write into it).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IKVContainer GetIKVContainer()
        {
            mValues["ItemID"] = ItemID;
            mValues["Tech"] = Tech;
            mValues["Producer"] = ProducerProxy;
            mValues["Commander"] = Commander;
            mValues["isPrimary"] = isPrimary;
            return mValues;
        }

        /// <summary>
        /// The production lets go of its item: the item keeps it no more.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            if (mItem != null && mItem.TechProduction == this)
            {
                mItem.TechProduction = null;
            }
            mItem = null;
        }

        /// <summary>
        /// What the entity produces: a production per ability of its blueprint whose cast produces
        /// an entity (a ProduceEntityActionProvider).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TechProduction[] ProductionInfoOf(Entity<Sim> entity)
        {
            AbilityCollectionAttributes abilityCollection = entity.Attributes<AbilityCollectionAttributes>();
            if (abilityCollection?.AbilitiesCollection == null)
            {
                return System.Array.Empty<TechProduction>();
            }

            List<TechProduction> productions = new List<TechProduction>();
            Entity<Sim> commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity);
            foreach (AbilitiesForLifetimeStage abilitiesForLifetimeStage in abilityCollection.AbilitiesCollection)
            {
                AbilityForLifetimeStageEntry[] entries = abilitiesForLifetimeStage.AbilityForLifetimeStageEntryArray;
                if (entries == null)
                {
                    continue;
                }

                for (int i = 0; i < entries.Length; i++)
                {
                    if (entries[i].Ability.IsValid && entries[i].Ability.Resolved is AbilityAttributes ability
                        && ability.OnCastActions?.Resolved is ProduceEntityActionProvider produce
                        && produce.BlueprintToProduce?.Resolved is EntityBlueprint blueprint)
                    {
                        productions.Add(new TechProduction(0, blueprint, blueprint.GetElement<ProduceTechAttributes>()?.TechToProduce, entity, commander));
                    }
                }
            }
            return productions.ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ProductionItem FindItem(Entity<Sim> producer, Tag queueTag, int itemID)
        {
            if (!producer.IsValid || !producer.TryGetComponent(out ProductionComponent productionComponent))
            {
                return null;
            }

            ProductionQueue queue = productionComponent.GetQueue(queueTag);
            if (queue == null)
            {
                return null;
            }

            for (int i = 0; i < queue.ProductionQueueCollection.Count; i++)
            {
                if (queue.ProductionQueueCollection[i].ItemID == itemID)
                {
                    return queue.ProductionQueueCollection[i];
                }
            }
            return null;
        }
    }
}
