using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Audio;
using Carbon.Core;

namespace Carbon.Simulation
{
    /// <summary>
    /// One level of a heat map region: the value at which it activates and what it reports then.
    /// This version's class stood only in HeatMapHelper.cs, a file of another version kept out of
    /// the build.
    /// </summary>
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
}
