using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Numerics.VectorPrimitives;
using Carbon.Core.Utils;

namespace Carbon.Simulation
{
    public static class FormationHelper
    {
        static readonly Collection<Circle> sCircleScratchpad;
        static readonly Collection<Entity<Sim>> sEntityScratchpad;
        static readonly Collection<OffsetFromDestination> sOffsetScratchpad;
        static readonly FormationLayer[] sLayers;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real CalculateSpacing(Entity<Sim> entity)
        {
            var spacing = Real.Zero;
            var attributes = entity.Attributes.Get<SimAttributes>();

            switch(attributes.SimType)
            {
                // Different sim types could have their own spacing based on size
                default:
                    spacing = new Real(0.75f);
                    break;
            }

            return spacing;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static FormationHelper()
        {
            sLayers = new[] {
                new FormationLayer(6, new[] {new Real(0.55f)}),
                new FormationLayer(12, new[] {new Real(1.05f)}),
                new FormationLayer(18, new[] {new Real(1.55f)}),
            };

            sCircleScratchpad = new Collection<Circle>();
            sEntityScratchpad = new Collection<Entity<Sim>>();
            sOffsetScratchpad = new Collection<OffsetFromDestination>();
        }

        /// <summary>
        ///     Lays out entities with disks adjacent to a target position, in a layered ring. For
        ///     our purposes, they would start with a single entity immediately around the destination.
        ///     The next layer moves towards the left side of the selection (most valuable entities on
        ///     the y-axis), and then cycles slowly(?). Entities with the same value are ordered by their
        ///     location towards the right of the left most selection. This means that they would align
        ///     with the inner rind of that layer.
        /// </summary>
        /// <remarks>
        ///     The wording in this function doesn't map perfectly to the the implementation, where x-axis
        ///     is technically also y-axis. It's hard to describe otherwise. The most correct way of
        ///     describing this method would be: arrange and order roughly by fitness, from inside
        ///     out by the following: +X axis, +Y axis, -X, -Y, +X(layer+1), +Y(layer+1), -X(layer+1)...
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ArrangeEntities(Collection<Entity<Sim>> entities, Dictionary<Entity<Sim>, Vector2> offsets, Vector2 destination)
        {
            Debug.Assert(entities.Count >= 2, "Fomations only apply to two or more entities");

            ArrangeEntitiesAndAssignOffsets(entities, offsets, destination);

#if DEBUG_VERBOSE
            AssertThatAllEntitiesHaveOffsets(entities, offsets);
#endif

            foreach (var entity in entities)
            {
                Real spacing = CalculateSpacing(entity);
                entity.Attributes.Get<MovementAttributes>().Value.MoveSpacing = spacing;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ArrangeEntitiesAndAssignOffsets(Collection<Entity<Sim>> entities, Dictionary<Entity<Sim>, Vector2> offsets, Vector2 destination)
        {
            var layers = sLayers;
            var layerEntities = sEntityScratchpad;
            var groupEntities = new Collection<Entity<Sim>>();
            var groupOffsets = sOffsetScratchpad;
            var layerIndex = 0;

            groupEntities.AddRange(entities);
            groupEntities.SortBySumOfComponents();

            while (groupEntities.Count > 0)
            {
                var layer = layers[layerIndex % layers.Length];
                var isFirst = layerIndex == 0;
                
                // There will always be a second layer
                {
                    layerEntities.Clear();
                    AddEntitiesInLayer(layerEntities, groupEntities, layer);
                    
                    layerEntities.SortBySumOfComponents();
                    layerEntities.CalculateOffsets(destination, groupOffsets);

                    // Remove outlier that fails to fit the layer
                    if (!isFirst)
                    {
                        while (layerEntities.Count > 0
                               && !layer.Fits(layerEntities.Count))
                        {
                            var last = layerEntities.Count - 1;
                            layerEntities.RemoveAtFast(last);
                            groupOffsets.RemoveAtFast(last);
                        }
                    }
                }

                // Assign each entity in the layer the offset calculated for it
                {
                    for (var i = 0; i < layerEntities.Count; ++i)
                    {
                        var entity = layerEntities[i];
                        offsets.Add(entity, groupOffsets[i].Offset);
                    }
                }

                groupEntities.RemoveRange(layerEntities);
                layerIndex++;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddEntitiesInLayer(Collection<Entity<Sim>> entitiesInLayer, Collection<Entity<Sim>> groupEntities, FormationLayer layer)
        {
            for (var i = 0; i < groupEntities.Count; ++i)
            {
                var entity = groupEntities[i];

                if (IsInLayer(entity, layer))
                {
                    entitiesInLayer.Add(entity);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsInLayer(Entity<Sim> entity, FormationLayer layer)
        {
            var attributes = entity.Attributes.Get<SimAttributes>();

            switch (attributes.SimType)
            {
                default: return true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private static void AssertThatAllEntitiesHaveOffsets(Collection<Entity<Sim>> entities, Dictionary<Entity<Sim>, Vector2> offsets)
        {
            for (var i = 0; i < entities.Count; ++i)
            {
                var entity = entities[i];
                Debug.Assert(offsets.ContainsKey(entity), $"Entity [{entity.Index}] ({entity.Attributes.Get<SimAttributes>().SimType}) has no offset");
            }
        }
    }
}
