// Stands in for the absent engine: restricts the editor's picker to one kind of sound object.
using System;

namespace Carbon.Audio
{
    public enum AudioAssetTypes
    {
        Events
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AudioAssetTypeAttribute : Attribute
    {
        public AudioAssetTypeAttribute(AudioAssetTypes types)
        {
            Types = types;
        }

        public AudioAssetTypes Types { get; }
    }
}
