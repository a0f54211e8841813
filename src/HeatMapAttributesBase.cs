/*
 * Holds the editable settings of one heat map: decay time and amount, maximum value, cell size and
 * tint, each shown in the editor under the HeatMap category, with the numeric ones limited to zero
 * or more. Two further values, an event type and a cell value modifier, are hidden from the
 * editor, left out of JSON reading and writing, and can only be assigned from derived classes.
 * CalculateDecreasedHeatForHeatMap turns the two decay settings into the heat left in a cell after
 * a time step.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using System;
using Carbon.Core.Utility;
using LitJson;
using static Carbon.Simulation.InfluenceMap<Carbon.Core.Numerics.Q64.Real>;

namespace Carbon.Simulation
{
	[AttributeType]
	public class HeatMapAttributesBase : ObjectBase
	{
		private Real mDecreaseHeatTime;
		private int mDecreaseHeatAmount;
		private int mMaxValue;
		private int mCellSize;
		private Colour mFXTint;
		private Type mHeatMapEventType;
		private CellValueModifier mHeatMapDecreaseDelegate;

		/// <summary>
		/// The time until we decrease Heat at heatmap
		/// </summary>
		[ValueRange(MinValue = 0)]
		[PropertyMetadata(display: true, name: "Decrease Heat Time", category: "HeatMap", description: "The time until we decrease heat on heatmap")]
		public Real DecreaseHeatTime
		{
			get { return mDecreaseHeatTime; }
			set { mDecreaseHeatTime = value; }
		}

		/// <summary>
		/// The amount of heat to decrease in every DecreaseHeatTime time
		/// </summary>
		[ValueRange(MinValue = 0)]
		[PropertyMetadata(display: true, name: "Decrease Heat Amount", category: "HeatMap", description: "The amount of heat to decrease each time on heatmap")]
		public int DecreaseHeatAmount
		{
			get { return mDecreaseHeatAmount; }
			set { mDecreaseHeatAmount = value; }
		}

		[ValueRange(MinValue = 0)]
		[PropertyMetadata(display: true, name: "Max Value", category: "HeatMap", description: "The maximum value of the heatmap")]
		public int MaxValue
		{
			get { return mMaxValue; }
			set { mMaxValue = value; }
		}

		[ValueRange(MinValue = 0)]
		[PropertyMetadata(display: true, name: "Cell Size", category: "HeatMap", description: "The size of each cell, the location points will accumulate points according to this")]
		public int CellSize
		{
			get { return mCellSize; }
			set { mCellSize = value; }
		}

		[PropertyMetadata(display: true, name: "FX Tint", category: "HeatMap", description: "Color of heat")]
		public Colour FXTint
		{
			get { return mFXTint; }
			set { mFXTint = value; }
		}

		/// <summary>
		/// Left out of JSON in both directions, so loading data never sets it; only a derived class
		/// can assign it.
		/// </summary>
		[PropertyMetadata(display: false)]
		[JsonIgnore(JsonIgnore.ReadWrite)]
		[DirectCopyOnMigration()]
		public Type HeatMapEventType
		{
			get { return mHeatMapEventType; }
			protected set { mHeatMapEventType = value; }
		}

		[PropertyMetadata(display: false)]
		[JsonIgnore(JsonIgnore.ReadWrite)]
		[DirectCopyOnMigration()]
		public CellValueModifier HeatMapDecreaseDelegate
		{
			get { return mHeatMapDecreaseDelegate; }
			protected set { mHeatMapDecreaseDelegate = value; }
		}

		/// <summary>
		/// A cell's heat after deltaTime: DecreaseHeatAmount less per DecreaseHeatTime, in
		/// proportion to the time passed, never below zero. With no decrease time the whole
		/// amount goes at once.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public Real CalculateDecreasedHeatForHeatMap(Real originalHeat, Real deltaTime)
		{
			// The amount is cast to Real before dividing, so fractions are kept: amount 10, time 2
			// and delta 0.5 give 10 × 0.5 / 2 = 2.5, turning heat 3 into 0.5 while heat 1 is
			// clamped to 0. A time of zero, which the value range allows, takes the second branch
			// and never divides by zero.
			Real decrease = mDecreaseHeatTime > Real.Zero ? (Real)mDecreaseHeatAmount * deltaTime / mDecreaseHeatTime : (Real)mDecreaseHeatAmount;
			return Real.Max(Real.Zero, originalHeat - decrease);
		}
	}
}
