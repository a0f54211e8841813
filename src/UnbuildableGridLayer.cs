namespace Carbon.Simulation
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Carbon.Attributes;
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Core.Grid;
    using Carbon.Core.Map;
    using Carbon.Simulation.Data;

    /// <summary>
    /// A layer of grids to represent unbuildable topology
    /// </summary>
    public sealed partial class UnbuildableGridLayer<TEntity> : IGridLayer where TEntity : EntityType
    {
        /// <summary>
        /// The value to use initially when setting a grid.
        /// </summary>
        public const int kBuildableValue = 0;

        /// <summary>
        /// The value to use when marking grids as not buildable
        /// </summary>
        public const int kUnbuildableValue = 1;

        /// <summary>
        /// A default value that is provided to set the capacity of the sparse property
        /// array to avoid initial resizes.
        /// </summary>
        public const int kExpectedCapacity = 500;

        ///<summary>
        /// The construction layers tracked by this grid layer.
        ///</summary>
        public static readonly ConstructionLayer[] AllLayers =
        {
            ConstructionLayer.Ground,
            ConstructionLayer.Anchored,
            ConstructionLayer.Air,
            ConstructionLayer.Water
        };

        /// <summary>
        /// Grids are keyed by the int value of ConstructionLayer, so lookups throw for a layer that
        /// was never added.
        /// </summary>
        public readonly Dictionary<int, Grid2SparseProperty<int>> Grids;

        /// <inheritdoc />
        public Grid2SparseProperty<int> GroundGrid => null;

        /// <summary>
        /// Creates a layer without grids; <see cref="Initialize"/> makes them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UnbuildableGridLayer()
        {
            Grids = new Dictionary<int, Grid2SparseProperty<int>>();
        }

        /// <summary>
        /// Makes a grid per construction layer, every cell buildable, over the given grid area (its
        /// cells counted from the world origin without one).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(GridRect gridRect = null)
        {
            Grids.Clear();
            for (int i = 0; i < AllLayers.Length; ++i)
            {
                var grid = new Grid2SparseProperty<int>(kBuildableValue);
                grid.Initialise(kExpectedCapacity, kUnbuildableValue, 0);
                if (gridRect != null)
                {
                    grid.AssignGridRect(gridRect);
                }
                Grids[(int)AllLayers[i]] = grid;
            }
        }

        /// <summary>
        /// Takes over the other layer's cells that lie in the grid area, on every layer, and the
        /// area as the grids' own.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CopyFrom<T1>(UnbuildableGridLayer<T1> other, GridRect gridRect) where T1 : EntityType
        {
            for (int i = 0; i < AllLayers.Length; ++i)
            {
                int layer = (int)AllLayers[i];
                Grid2SparseProperty<int> grid = Grids[layer];
                grid.AssignGridRect(gridRect);
                for (int y = 0; y < gridRect.Rows; ++y)
                {
                    for (int x = 0; x < gridRect.Columns; ++x)
                    {
                        var cell = new GridCellID(x, y);
                        grid.SetValue(cell, other.Grids[layer].GetValue(cell));
                    }
                }
            }
        }

        /// <summary>
        /// A building placed on the cell (Add) makes it unbuildable on the layer until every
        /// building placed there is gone (Remove): the cell counts the buildings on it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ModifyCell(ConstructionLayer layer, GridCellID cell, GridLayerAction action)
        {
            if (!Grids.TryGetValue((int)layer, out Grid2SparseProperty<int> grid))
            {
                return;
            }

            int buildings = grid.GetValue(cell);
            if (action == GridLayerAction.Add)
            {
                grid.SetValue(cell, buildings + kUnbuildableValue);
            }
            else
            {
                grid.SetValue(cell, System.Math.Max(buildings - kUnbuildableValue, kBuildableValue));
            }
        }

        /// <summary>
        /// Creates a deep copy of another layer within the given grid area.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <param name="gridRect">The grid area to copy.</param>
        /// <returns>The deep copy of other.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UnbuildableGridLayer<T2> GetDeepCopy<T1, T2>(UnbuildableGridLayer<T1> other, GridRect gridRect) where T1 : EntityType where T2 : EntityType
        {
            UnbuildableGridLayer<T2> newUnbuildableGridLayer = new UnbuildableGridLayer<T2>();
            // Initialize must run before CopyFrom so the grid dictionary is populated.
            newUnbuildableGridLayer.Initialize();
            newUnbuildableGridLayer.CopyFrom(other, gridRect);
            return newUnbuildableGridLayer;
        }

        #region Modifiers

        /// <summary>
        ///  Determines whether the specified position is buildable on the specified layer
        ///  assuming the center of the barrier is placed on the grid.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="layer">The layer.</param>
        /// <returns>
        ///  <c>true</c> if the specified position is buildable; otherwise, <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsPositionBuildable(Vector2 position, GridRect gridRect, ConstructionLayer layer)
        {
            // The Anchored layer is always checked as well, so anchored ground blocks every layer.
            bool result = Grids[(int)layer].IsDefault(gridRect, kBuildableValue) &&
                          Grids[(int)ConstructionLayer.Anchored].IsDefault(gridRect, kBuildableValue);
            return result;
        }

        /// <summary>
        /// Determines whether the is area buildable.
        /// </summary>
        /// <param name="snapPosition">The snap position.</param>
        /// <param name="layer">The layer.</param>
        /// <param name="modifierAttributes">The modifier attributes.</param>
        /// <param name="gridRectReference">The grid rect reference.</param>
        /// <returns>
        ///   <c>true</c> if the is area buildable; otherwise, <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsAreaBuildable(Vector2 snapPosition, ConstructionLayer layer, GridConnectivityModifierAttributes modifierAttributes, GridRect gridRectReference)
        {
            // Each flag chooses whether its layer is tested at all; when neither flag is set, the
            // area counts as buildable.
            bool useSelfLayer = modifierAttributes.IgnoreStructure.Includes(GridConnectivityModifierAttributes.kExcludeSameType);
            bool useAnchorLayer = modifierAttributes.IgnoreAnchor.Includes(GridConnectivityModifierAttributes.kExcludeSameType);

            if (modifierAttributes.IgnoreStructure.Includes(GridConnectivityModifierAttributes.kExcludeSameFoundation) ||
                modifierAttributes.IgnoreAnchor.Includes(GridConnectivityModifierAttributes.kExcludeSameFoundation))
            {
                // The overlaps are summed, and the area is buildable only when the total equals
                // kBuildableValue, which is 0.
                int result = 0;
                if (useSelfLayer)
                {
                    result += Grids[(int) layer].Overlap(gridRectReference);
                }
                if (useAnchorLayer)
                {
                    result += Grids[(int) ConstructionLayer.Anchored].Overlap(gridRectReference);
                }
                return result == kBuildableValue;
            }

            // Without the same-foundation flag, each selected layer must be entirely at the
            // buildable value.
            if (useSelfLayer)
            {
                if (Grids[(int) layer].IsDefault(gridRectReference, kBuildableValue) == false)
                {
                    return false;
                }
            }

            if (useAnchorLayer)
            {
                if (Grids[(int) ConstructionLayer.Anchored].IsDefault(gridRectReference, kBuildableValue) == false)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
}
