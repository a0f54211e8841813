/*
 * Defines two editor-exposed data holders with no logic of their own.
 * DiplomacyStateViewOverrideAttributes keeps four DiplomacyState values, one per viewing
 * relationship (self, allied, hostile, neutral). By their metadata, each lists allegiances to show
 * as if they were in that relationship. FactionColorAttribute keeps one streamable texture
 * descriptor tied to an asset bundle subpath.
 */
namespace Carbon.Simulation.Data
{
    using System.Runtime.CompilerServices;
    using Attributes;
    using Core;
    using Core.Collections;
    using LitJson;

    /// <summary>
    /// This class carries AttributeType and derives from ObjectBase; FactionColorAttribute below
    /// has neither.
    /// </summary>
    [AttributeType]
    public class DiplomacyStateViewOverrideAttributes : ObjectBase
    {
        /// <summary>
        /// Until set, each override holds the default value of DiplomacyState.
        /// </summary>
        private DiplomacyState m_selfOverride;
        private DiplomacyState m_friendlyOverride;
        private DiplomacyState m_hostileOverride;
        private DiplomacyState m_neutralOverride;

        /// <summary>
        /// The setters do not stop one allegiance from appearing in more than one of the four
        /// overrides.
        /// </summary>
        [PropertyMetadata(true, "Self Override Allegiances", "Color", "Any allegiances selected will show as if you controlled them" )]
        public DiplomacyState SelfOverride
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_selfOverride; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_selfOverride = value; }
        }
        
        /// <summary>
        /// Grouped under Color like the other three.
        /// </summary>
        [PropertyMetadata( true, "Allied Override Allegiances", "Color", "Any allegiances selected will show as if you were allied to them" )]
        public DiplomacyState FriendlyOverride
        { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_friendlyOverride; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_friendlyOverride = value; }
        }
        
        [PropertyMetadata(true, "Hostile Override Allegiances", "Color", "Any allegiances selected will show as if you were hostile to them")]
        public DiplomacyState HostileOverride
        { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_hostileOverride; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_hostileOverride = value; }
        }
        [PropertyMetadata(true, "Neutral Override Allegiances", "Color", "Any allegiances selected will show as if you were neutral to them")]
        public DiplomacyState NeutralOverride
        { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_neutralOverride; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_neutralOverride = value; }
        }
    }

    /// <summary>
    /// A plain class with one property; nothing here validates or loads the texture.
    /// </summary>
    public class FactionColorAttribute
    {
        private StreamableAssetDescriptor m_textureSad;

        /// <summary>
        /// The StreamableAssetTypeProperty subpath "units/colours" goes with the descriptor.
        /// </summary>
        [PropertyMetadata(true, "Campaign Occlusion Ramp Texture", "Presentation", "Campaign ramp texture used for the occlusion color mask.")]
        [StreamableAssetTypeProperty(AssetBundleSubPath = "units/colours")]
        public StreamableAssetDescriptor Texture
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_textureSad; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_textureSad = value; }
        }
    }
}
