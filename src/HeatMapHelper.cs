using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Audio;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Grid.CellEnumeration;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Numerics.VectorPrimitives;
using Carbon.Core.Pooling;
using Carbon.Core.Utils;

namespace Carbon.Simulation
{
    public class HeatMapRegionThreshold : IReleasable
    {
        const int kExpectedMaxThresholds = 8;

        Rect regionRect;
        bool normalized;
        Real timeBetweenSamples;
        Real rate;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            regionRect = new Rect();
            normalized = false;
            timeBetweenSamples = 0;
            rate = 0;
            Thresholds.Clear();
        }

        public Rect Rect
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return regionRect; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { regionRect = value; }
        }

        public bool IsNormalized
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return normalized; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { normalized = value; }
        }

        public Real TimeBetweenSamples
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return timeBetweenSamples; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { timeBetweenSamples = value; }
        }

        public Real Rate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return rate; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { rate = value; }
        }

        public readonly Collection<HeatMapThreshold> Thresholds = new Collection<HeatMapThreshold>();
    }

    public class HeatMapThreshold
    {
        int value;
        string tag;
        AudioTag audioTag;
        Colour debugColour;

        [PropertyMetadata(true, "Threshold", "HeatMap", "The level at which this threshold activates")]
        public int Value {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return value; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.value = value; }
        }

        [PropertyMetadata(true, "Tag", "HeatMap", "The tag associated with this threshold")]
        public string Tag {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return tag; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { tag = value; }
        }

        [PropertyMetadata(true, "Audio Tag", "Audio", "The  audio tag associated with this threshold")]
        public AudioTag AudioTag {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return audioTag; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { audioTag = value; }
        }

        [PropertyMetadata(true, "Debug Colour", "HeatMap", "Colour when drawn in DebugGrid")]
        public Colour DebugColour {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return debugColour; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { debugColour = value; }
        }
    }

    public class HeatMapHelper<TEntity, TComponent>
        where TEntity : EntityType
        where TComponent : HeatMapComponentBase<TEntity, TComponent>, new()
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GridRect BuildHeatMapGridRect(int heatMapCellSize, IntRect playableArea, int cellSize)
        {
            var heatMapScale = (Real) cellSize / heatMapCellSize;
            var heatMapColumns = (ushort) (playableArea.Width * heatMapScale);
            var heatMapRows = (ushort) (playableArea.Height * heatMapScale);
            var heatMapAnchorCorner = new IntVector2(0, 0);

            return new GridRect(heatMapColumns, heatMapRows, heatMapCellSize, heatMapAnchorCorner);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void IncreaseHeat(Entity<TEntity> heatMap, Vector2 point, Real increaseHeatAmount)
        {
            var component = heatMap.GetComponent<TComponent>();
            var gridPoint = component.InfluenceMap.GridRect.GetPointInLocalSpace(point);

            Debug.Assert(gridPoint.X >= 0 && gridPoint.X < component.InfluenceMap.GridRect.RightExtent);
            Debug.Assert(gridPoint.Y >= 0 && gridPoint.Y < component.InfluenceMap.GridRect.TopExtent);

            var cellID = component.InfluenceMap.GridRect.GetCellIDForVector(gridPoint);

            IncreaseCellHeat(component, cellID, increaseHeatAmount);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void IncreaseHeatBlendToNeighbouringCells(Entity<TEntity> heatMap, Vector2 point, Real increaseHeatAmount)
        {
            var hmComponent = heatMap.GetComponent<TComponent>();

            Debug.Assert(point.X >= 0 && point.X < hmComponent.InfluenceMap.GridRect.RightExtent,
                $"Heat map X value ({point.X}) must be within {hmComponent.InfluenceMap.GridRect.RightExtent}");
            Debug.Assert(point.Y >= 0 && point.Y < hmComponent.InfluenceMap.GridRect.TopExtent,
                $"Heat map Y value ({point.Y}) must be within {hmComponent.InfluenceMap.GridRect.TopExtent}");

            var amountBlendToNeighbouringCell = hmComponent.InfluenceMap.CellSize / 2;
            var heatRect = new Rect(point, amountBlendToNeighbouringCell * 2, amountBlendToNeighbouringCell * 2);

            var singleCell = (heatRect.MinCellID == heatRect.MaxCellID)
                || (heatRect.MaxCellID.X == heatRect.MinCellID.X && heatRect.MaxCellID.Y < heatRect.MinCellID.Y)
                || (heatRect.MaxCellID.X < heatRect.MinCellID.X && heatRect.MaxCellID.Y == heatRect.MinCellID.Y);

            if (singleCell)
            {
                // increase the NW block
                IncreaseCellHeat(hmComponent, heatRect.MaxCellID, increaseHeatAmount);
                return;
            }

            var points = new GridCellID[4];
            var pointX = Numbers.Clamp(heatRect.Min.X, 0, hmComponent.InfluenceMap.GridRect.RightExtent - 1);
            var pointY = Numbers.Clamp(heatRect.Max.Y, 0, hmComponent.InfluenceMap.GridRect.TopExtent - 1);

            var cellSize = hmComponent.Attributes.CellSize;
            var xColumn = (ushort) (pointX / cellSize);
            var yRow = (ushort) (pointY / cellSize);

            Real pointXSourceSpace = pointX % cellSize;
            Real pointYSourceSpace = pointY % cellSize;

            // This information is in the point, left/top right/bottom calculations
            var heatRectMinInCellSpace = pointX - (pointXSourceSpace < cellSize / 2 ? cellSize / 2 : 0);
            var heatRectMaxInCellSpace = pointY + (pointYSourceSpace < cellSize / 2 ? 0 : cellSize / 2);

            var widthOfBlendedLeftSide = Numbers.Clamp(heatRectMinInCellSpace - heatRect.Min.X, 0, cellSize);
            var heightOfBlendedTopSide = Numbers.Clamp(heatRect.Max.Y - heatRectMaxInCellSpace, 0, cellSize);

            var widthOfBlendedRightSide = Real.Max(Real.Zero, heatRect.Max.X - (heatRectMinInCellSpace + cellSize));
            var heightOfBlendedBottomSide = Real.Max(Real.Zero, heatRect.Min.Y - (heatRectMaxInCellSpace - cellSize));

            Debug.Assert(widthOfBlendedLeftSide + widthOfBlendedRightSide <= cellSize, $"Left {widthOfBlendedLeftSide} + Right {widthOfBlendedRightSide} of NW-SE blend area cannot exceed cell size when increasing heat map");
            Debug.Assert(heightOfBlendedTopSide + heightOfBlendedBottomSide <= cellSize, $"THeight {heightOfBlendedTopSide} + BHeight {heightOfBlendedBottomSide} of NW-SE blend area cannot exceed cell size when increasing heat map");

            var widthNotBlendedLeftSide = cellSize - widthOfBlendedLeftSide;
            var heightOfNotBlendedTopSide = cellSize - heightOfBlendedTopSide;

            var percentageWidthLeftSide = Inverse.MulWith(widthNotBlendedLeftSide, cellSize);
            var percentageHeightTopSide = Inverse.MulWith(heightOfNotBlendedTopSide, cellSize);

            var topLeftIncreaseHeat = increaseHeatAmount.MulWith(percentageWidthLeftSide).MulWith(percentageHeightTopSide);
            var topRightIncreaseHeat = increaseHeatAmount.MulWith(Inverse.MulWith(widthOfBlendedRightSide, cellSize)).MulWith(percentageHeightTopSide);
            var bottomLeftIncreaseHeat = increaseHeatAmount.MulWith(percentageWidthLeftSide).MulWith(Inverse.MulWith(heightOfBlendedBottomSide, cellSize));
            var bottomRightIncreaseHeat = increaseHeatAmount.MulWith(Inverse.MulWith(widthOfBlendedRightSide, cellSize)).MulWith(Inverse.MulWith(heightOfBlendedBottomSide, cellSize));

            points[0] = new GridCellID(xColumn, yRow);
            points[1] = hmComponent.InfluenceMap.GridRect.NextCellHorizontally(points[0]);
            points[2] = hmComponent.InfluenceMap.GridRect.NextCellVertically(points[0]);
            points[3] = hmComponent.InfluenceMap.GridRect.NextCellHorizontally(points[2]);

            // increase the NW block
            IncreaseCellHeatByOverlappingArea(hmComponent, points[0], heatRect, topLeftIncreaseHeat);

            // increase the NE block
            if (widthOfBlendedRightSide.NotEqual(Real.Zero)) {
                IncreaseCellHeatByOverlappingArea(hmComponent, points[1], heatRect, topRightIncreaseHeat);
            }

            // increase the SW block
            if (widthNotBlendedLeftSide.NotEqual(Real.Zero)) {
                IncreaseCellHeatByOverlappingArea(hmComponent, points[2], heatRect, bottomLeftIncreaseHeat);
            }

            // increase the SE block
            if (widthOfBlendedRightSide.NotEqual(Real.Zero)) {
                IncreaseCellHeatByOverlappingArea(hmComponent, points[3], heatRect, bottomRightIncreaseHeat);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void IncreaseCellHeatByOverlappingArea(HeatMapComponentBase<TEntity, TComponent> heatMapComponent, GridCellID cell, Rect heatRect, Real increaseHeatAmount)
        {
#if DEBUG
            var cellIdAsRect = heatMapComponent.InfluenceMap.GridRect.NormalizeCellRect(cell);
            Debug.Assert(cellIdAsRect.Overlaps(heatRect), "Cannot blend from areas of the map that do not overlap");
#endif

            IncreaseCellHeat(heatMapComponent, cell, increaseHeatAmount);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateMap(Entity<TEntity> heatMap, InfluenceMap<Real> influenceMap)
        {
            var component = heatMap.GetComponent<TComponent>();
            component.InfluenceMap.CopyFrom(influenceMap);
        }

        /// <remarks>
        ///     We can't use <see cref="InfluenceMap{T}.ModifyAllValues"/> here because the calculations are not atomic:
        ///     Real can decay to zero. We can easily add a check for the previous value of the cell but
        ///     I elected not to, favoring a simple iteration over cell enumerator approach.
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DecreaseHeat(Entity<TEntity> heatMap, Real deltaTime)
        {
            var component = heatMap.GetComponent<TComponent>();

            // Count rows descending, since a good chunk of cells tend to get cleared out it's likely
            // for operations to approach the last cells to be cleared. This isn't guaranteed, but if
            // it happens, the best routine we can find out the path with the least branch operations.
            for (var row = component.InfluenceMap.Rows - 1; row >= 0; --row)
            {
                for (ushort column = 0; column < component.InfluenceMap.Columns; column++)
                {
                    var cell = new GridCellID(column, (ushort) row);
                    var original = component.InfluenceMap.GetValue(cell);
                    var updated = component.Attributes.CalculateDecreasedHeatForHeatMap(original, deltaTime);

                    component.InfluenceMap.SetValue(cell, updated);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void IncreaseCellHeat(HeatMapComponentBase<TEntity, TComponent> component, GridCellID cell, Real increaseHeatAmount)
        {
            Debug.Assert(component.InfluenceMap.GridRect.ContainsIndex(cell.Index));
            Debug.Assert(component.InterpolatedInfluenceMap.GridRect.ContainsIndex(cell.Index));
            
            var influenceMapTargetValue = component.InterpolatedInfluenceMap.GetValue(cell);
            var updatedTargetValue = influenceMapTargetValue + increaseHeatAmount;
            var clampedUpdatedTargetValue = Numbers.Clamp(updatedTargetValue, Real.Zero, Real.Two);
            
            component.InterpolatedInfluenceMap.SetValue(cell, clampedUpdatedTargetValue);
        }
    }

    public static class HeatMapAttributesHelper<TAttributes>
        where TAttributes : HeatMapAttributesBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HandlesEvent(Reference<TAttributes>[] heatMapAttributes, Type eventType)
        {
            for (var i = 0; i < heatMapAttributes.Length; ++i)
            {
                var attribute = heatMapAttributes[i];

                if (attribute.Value.HeatMapEventType == eventType)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
