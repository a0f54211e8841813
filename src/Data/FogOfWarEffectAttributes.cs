/*
 * Stores the tunable look of the fog of war: a colour, two intensities and an overlay texture
 * path. All are plain get/set properties with no checks in their setters.
 */
using Carbon.Attributes;
using Carbon.Core;
using LitJson;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class FogOfWarEffectAttributes : ObjectBase
    {
        Colour m_Colour;
        [PropertyMetadata(true, "Colour", "Fog Of War", "Colour of the fog of war")]
        public Colour Colour
        {
            get { return m_Colour; }
            set { m_Colour = value; }
        }

        float m_ExploredIntensity;
        /// <summary>
        /// The 0 to 1 range is only declared by the attribute; the setter stores any float, so a
        /// value such as 1.5 is kept unchanged here.
        /// </summary>
        [ValueRange(MinValue = 0,MaxValue = 1)]
        [PropertyMetadata(true, "Explored Intensity", "Fog Of War", "How thick the fog of war is in explored regions")]
        public float ExploredIntensity
        {
            get { return m_ExploredIntensity; }
            set { m_ExploredIntensity = value; }
        }

        float m_UnexploredIntensity;
        [ValueRange(MinValue = 0,MaxValue = 1)]
        [PropertyMetadata(true, "Unexplored Intensity", "Fog Of War", "How thick the fog of war is in unexplored regions")]
        public float UnexploredIntensity
        {
            get { return m_UnexploredIntensity; }
            set { m_UnexploredIntensity = value; }
        }

        /// <summary>
        /// Names the texture as a string rather than holding a loaded asset.
        /// </summary>
        string m_OverlayTexture;
        [PropertyMetadata(true, "Overlay Texture", "Fog Of War", "Texture used as a tactical overlay")]
        public string OverlayTexture
        {
            get { return m_OverlayTexture; }
            set { m_OverlayTexture = value; }
        }
    }
}
