/*
 * Lists the skeletons an entity exposes and, once loaded, indexes their bone info by bindable
 * skeleton type so other systems can look it up. The lookup is built only in the post-load hook,
 * so it stays null until OnLoad has run.
 */
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Data;
using Carbon.Core.Serialization;
using Carbon.Core.Utility;
using LitJson;

namespace Carbon.Simulation.Data
{
    // A skeleton, a description of a root object, with
    // sub-transforms.

    [AttributeType]
    public sealed class SkeletonAttributes : EntityBlueprintElement, IPostProcessed
    {
        public SkeletonAttributes()
        {
        }

        [PropertyMetadata(true, "Skeletons", "Skeleton", "Bones exposed by this entity so that FX and other systems can use their positional data")]
        public Skeleton[] Skeletons { get; set; } = new Skeleton[] { };


        [JsonIgnore(JsonIgnore.TargetFlags.Save)]
        [DirectCopyOnMigration]
        [PropertyMetadata(false, "", "", "")]
        public StreamableAssetDescriptor ModelPath { get; set; } = null;

        [PropertyMetadata(false, "", "", "")]
        [JsonIgnore(JsonIgnore.TargetFlags.Save)]
        [DirectCopyOnMigration]
        public Dictionary<BindableSkeletons, SkeletonInfo[]> SkeletonInfoLookup { get; private set; } = null;

        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
            // Rebuilt from scratch on each load and sized to the skeleton count, so an empty
            // Skeletons array gives an empty lookup.
            SkeletonInfoLookup = new Dictionary<BindableSkeletons, SkeletonInfo[]>(Skeletons.Length);
            foreach (var skeleton in Skeletons)
            {
                // Dictionary.Add throws if two skeletons share a BindableTypeID, so each type may
                // appear only once. The ID is cast straight to the key type.
                SkeletonInfoLookup.Add((BindableSkeletons)skeleton.BindableTypeID, skeleton.SkeletonInfo);
            }
        }
    }
}
