using System;
using System.Runtime.CompilerServices;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
	/// <summary>
	/// Settings for level based fog
	/// </summary>
	[Serializable]
	public sealed class LevelFogAttributes
	{
		/// <summary>
		/// Defualt Attributes singleton.
		/// </summary>
		public static readonly LevelFogAttributes Default = new LevelFogAttributes();

		private bool __enabled;
		private float __fogBeginDistance;
		private float __fogEndDistance;
		private float __maxFogDensity;
		private Colour __fogColour;
		private float __fogScatterTightness;
		private bool __useHeightFog = false;
		private float __heightFogStart;
		private float __heightFogDensity;

		/// <summary>
		/// Default is constructed before this constructor runs, so it arrives here with all fields
		/// at their zero values and is then filled in. New instances are not given these values;
		/// they keep the zero defaults.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static LevelFogAttributes()
		{
			LevelFogAttributes defaults = Default;
			defaults.Enabled = true;
			// A negative begin distance moves the fog start 200 units in front of the camera, so
			// some fog is present even at distance 0.
			defaults.FogBeginDistance = -200f;
			defaults.FogEndDistance = 2000f;
			// 1.0 is the top of the documented 0-1 range. None of the setters clamp, so values
			// outside that range are stored unchanged.
			defaults.MaxFogDensity = 1.0f;
			// The four arguments are r, g, b and a, each in 0..1.
			defaults.FogColour = new Colour(0.2f, 0.25f, 0.25f,1.0f);
			defaults.FogScatterTightness = 0.5f;
			defaults.UseHeightFog = false;
			defaults.HeightFogStart = 0.0f;
			defaults.HeightFogDensity = 1f;
		}

		/// <summary>
		/// TRUE if fog is enabled, otherwise FALSE
		/// </summary>
		public bool Enabled
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => __enabled;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set => __enabled = value;
		}

		/// <summary>
		/// Distance in meters that fog starts
		/// </summary>
		public float FogBeginDistance
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => __fogBeginDistance;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set => __fogBeginDistance = value;
		}
		/// <summary>
		/// Distance in meters that fog is fully rendered
		/// </summary>
		public float FogEndDistance
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => __fogEndDistance;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set => __fogEndDistance = value;
		}
		/// <summary>
		/// Max density of fog. 0-1
		/// </summary>
		public float MaxFogDensity
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => __maxFogDensity;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set => __maxFogDensity = value;
		}
		/// <summary>
		/// Colour of fog in r, g, b values
		/// </summary>
		public Colour FogColour
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => __fogColour;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set => __fogColour = value;
		}
		/// <summary>
		/// How tight to place fog around the point in the scene that is focused. 0 = all fog, 1 = focus point clear
		/// </summary>
		public float FogScatterTightness
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => __fogScatterTightness;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set => __fogScatterTightness = value;
		}
		/// <summary>
		/// TRUE to use height fog, otherwise FALSE
		/// </summary>
		public bool UseHeightFog
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => __useHeightFog;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set => __useHeightFog = value;
		}
		/// <summary>
		/// Height that height fog begins at
		/// </summary>
		public float HeightFogStart
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => __heightFogStart;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set => __heightFogStart = value;
		}
		/// <summary>
		/// Density of height fog, used to blend the two fog densities by getting the height fog factor
		/// </summary>
		public float HeightFogDensity
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => __heightFogDensity;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set => __heightFogDensity = value;
		}

		/// <summary>
		/// Copies every field through its setter, so anything added to the class must also be added
		/// here. Passing a null other throws NullReferenceException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CopyFrom(LevelFogAttributes other)
		{
			Enabled = other.Enabled;
			FogBeginDistance = other.FogBeginDistance;
			FogEndDistance = other.FogEndDistance;
			MaxFogDensity = other.MaxFogDensity;
			// Colour is copied by value only if it is a struct; its definition is not shown here.
			FogColour = other.FogColour;
			FogScatterTightness = other.FogScatterTightness;
			UseHeightFog = other.UseHeightFog;
			HeightFogStart = other.HeightFogStart;
			HeightFogDensity = other.HeightFogDensity;
		}
	}
}
