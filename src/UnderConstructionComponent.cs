/*
 * Pooled per-site build state: the construction settings, the invoices the site was created from,
 * and BuiltPercentage, which ConstructionGoal raises from 0 towards 1 and tests in Enter and Tick.
 * Reserve fills a pooled instance, and the pool reset returns it to zero and empty for reuse.
 */
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Core.Profiling;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public class UnderConstructionComponent : PooledComponentBase<Sim, UnderConstructionComponent>
    {
        public ConstructionAttributes ConstructionAttributes;
        public readonly Collection<InventoryInvoice<Sim>> OriginalInvoices;
        /// <summary>
        /// Fraction of the build done, starting at 0 and complete at 1; the stats bar shows it
        /// multiplied by 100.
        /// </summary>
        public Real BuiltPercentage;
        public Real ConstructionRate;

        /// <summary>
        /// The constructors building the site, and the one of them in control of it (None once
        /// none is).
        /// </summary>
        public readonly Collection<Entity<Sim>> BeingConstructedBy = new Collection<Entity<Sim>>();
        public Entity<Sim> Commander;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UnderConstructionComponent()
        {
            OriginalInvoices = new Collection<InventoryInvoice<Sim>>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UnderConstructionComponent Reserve(ConstructionAttributes constructionAttrs, Collection<InventoryInvoice<Sim>> originalInvoices)
        {
            using (Profiler.Marker("UnderConstructionComponentReserve"))
            {
                UnderConstructionComponent component = PooledComponentBase<Sim, UnderConstructionComponent>.Reserve();

                component.ConstructionAttributes = constructionAttrs;

                // Entries are copied into the component's own collection, so the caller can clear
                // or reuse its collection afterwards.
                for (int i = 0; i < originalInvoices.Count; ++i)
                {
                    component.OriginalInvoices.Add(originalInvoices[i]);
                }

                return component;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            using (Profiler.Marker("UnderConstructionOnPoolObjectReleased"))
            {
                BuiltPercentage = Real.Zero;
                ConstructionRate = Real.Zero;
                ConstructionAttributes = null;
                BeingConstructedBy.Clear();
                Commander = Entity<Sim>.None;
                // Only empties the list; each invoice is released in ConstructionGoal.Tick when
                // construction finishes.
                OriginalInvoices.Clear();
            }
        }
    }
}
