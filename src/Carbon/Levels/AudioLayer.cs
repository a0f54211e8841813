/*
 * Defines data for ambient audio. AmbientAudioEnvironmentNodeAttribute holds one emitter's
 * transform, range, two audio tags, two flags, a play event and a blueprint reference. AudioLayer,
 * an ObjectBase tagged AttributeType, holds an array of those nodes plus a layer-wide flag. Every
 * property is a plain get/set over a private field, with accessors marked NoInlining so the JIT
 * does not inline them, and neither class has logic of its own.
 */
using Carbon.Attributes;
using Carbon.Audio;
using Carbon.Core;
using Carbon.Simulation;
using LitJson;
using static System.Runtime.CompilerServices.MethodImplAttribute;
using static System.Runtime.CompilerServices.MethodImplOptions;
using System.Runtime.CompilerServices;

namespace Carbon.Levels
{
    /// <summary>
    /// One ambient emitter. It has no constructor, so mOutlinerPath and mTransform start null,
    /// mRange at 0 and both flags false until assigned.
    /// </summary>
    public sealed class AmbientAudioEnvironmentNodeAttribute
    {
        string mOutlinerPath;

        /// <summary>
        /// Held by reference, so two nodes given the same Transform3 instance share position,
        /// rotation and scale, and Transform3's arrays can be changed through its getters.
        /// </summary>
        Transform3 mTransform;
        float mRange;
        AudioTag mAudioToPlay;
        AudioTag mControlSourceDefinition;
        bool mIsStatic;
        bool mIsAutoAmbience;
        /// <summary>
        /// Stored as a raw uint, and reads 0 when never set.
        /// </summary>
        uint mPlayEventTrigger;
        Reference<EntityBlueprint> mBlueprintToSpawn;

        [PropertyMetadata(true, "Outliner Path", "Audio", "Outliner Path for this emitter in the outliner.")]
        public string OutlinerPath { [MethodImpl(NoInlining)] get { return mOutlinerPath; } [MethodImpl(NoInlining)] set { mOutlinerPath = value; } }

        [PropertyMetadata(true, "Transform", "Visual Component", "Position/Transform/Scale of the ambient audio emitter.")]
        public Transform3 Transform { [MethodImpl(NoInlining)] get { return mTransform; } [MethodImpl(NoInlining)] set { mTransform = value; } }

        [PropertyMetadata(true, "Range", "Visual Component", "Ambient Audio Range.")]
        public float Range { [MethodImpl(NoInlining)] get { return mRange; } [MethodImpl(NoInlining)] set { mRange = value; } }

        /// <summary>
        /// Category reads and writes mAudioToPlay, not a field named after the property.
        /// </summary>
        [PropertyMetadata(true, "Category", "Audio", "Ambient Audio Category")]
        public AudioTag Category { [MethodImpl(NoInlining)] get { return mAudioToPlay; } [MethodImpl(NoInlining)] set { mAudioToPlay = value; } }

        /// <summary>
        /// MappedCategory reads and writes mControlSourceDefinition.
        /// </summary>
        [PropertyMetadata(true, "Control Source Definition", "Audio", "Ambient Audio Mapped Control Source")]
        public AudioTag MappedCategory { [MethodImpl(NoInlining)] get { return mControlSourceDefinition; } [MethodImpl(NoInlining)] set { mControlSourceDefinition = value; } }

        [PropertyMetadata(true, "Is Static", "Audio", "This Ambient Audio Node doesn't ever change locations")]
        public bool IsStatic { [MethodImpl(NoInlining)] get { return mIsStatic; } [MethodImpl(NoInlining)] set { mIsStatic = value; } }

        /// <summary>
        /// Unlike most properties here, its first PropertyMetadata argument is false, as on
        /// AudioLayer.IsAutoAmbienceSpawned.
        /// </summary>
        [PropertyMetadata(false, "Is Auto-Spawned", "Audio", "This Audio Node was spawned through Auto-Ambience")]
        public bool IsAutoAmbience { [MethodImpl(NoInlining)] get { return mIsAutoAmbience; } [MethodImpl(NoInlining)] set { mIsAutoAmbience = value; } }

        [PropertyMetadata(true, "Play Event", "Audio Event", "Event to fire when we want to play the ambient audio.")]
        public uint PlayEventTrigger { [MethodImpl(NoInlining)] get { return mPlayEventTrigger; } [MethodImpl(NoInlining)] set { mPlayEventTrigger = value; } }

        [PropertyMetadata(true, "Entity Blueprint", "Audio", "Blueprint to spawn when this ambient emitter is activated")]
        public Reference<EntityBlueprint> EntityBlueprint { [MethodImpl(NoInlining)] get { return mBlueprintToSpawn; } [MethodImpl(NoInlining)] set { mBlueprintToSpawn = value; } }
    }

    [AttributeType()]
    public class AudioLayer : ObjectBase
    {
        /// <summary>
        /// Null until assigned, so code reading AmbientAudioDecoration has to handle a null array
        /// as well as an empty one.
        /// </summary>
        AmbientAudioEnvironmentNodeAttribute[] mAmbientAudioDecoration;
        bool mIsAutoAmbienceSpawned;

        [PropertyMetadata(true, "Ambient Audio Decoration", "Misc", "Ambient Audio Decoration")]
        [JsonElement(Name = "AmbientAudioDecoration")]
        public AmbientAudioEnvironmentNodeAttribute[] AmbientAudioDecoration { [MethodImpl(NoInlining)] get { return mAmbientAudioDecoration; } [MethodImpl(NoInlining)] set { mAmbientAudioDecoration = value; } }

        [PropertyMetadata(false, "Is Auto-Ambience Spawned", "Misc", "Has auto-ambience been spawned already")]
        public bool IsAutoAmbienceSpawned { [MethodImpl(NoInlining)] get { return mIsAutoAmbienceSpawned; } [MethodImpl(NoInlining)] set { mIsAutoAmbienceSpawned = value; } }
    }
}
