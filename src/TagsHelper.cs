using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Simulation.Data;
using Carbon.Core.Collections;
using Carbon.Core.Utilities;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public static class TagsHelper
    {
        /// <summary>
        /// Integer division rounded up. For example, with 8 flags per byte, 20 tags gives 2 + 1 =
        /// 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetMaxTagsFlagsLength()
        {
            return (TagsAttributes.TagCount / FlagsHelper64.kFlagsPerByte) + (TagsAttributes.TagCount % FlagsHelper64.kFlagsPerByte == 0 ? 0 : 1);
        }

        /// <summary>
        /// Sets TagsModifier to a bit mask based on the tags length and then raises the
        /// attributes-modified event.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RecalculateFlags<TEntity>(TagsComponent<TEntity> tagsComponent)
            where TEntity : EntityType
        {
            AssertCorrectTagsFlagsLength(tagsComponent);

            // Multiply by two on the flags length, because we want to apply and remove TagsAttributes
            long flags = MathAlgorithms64.GetBitFlagsMask(tagsComponent.Attributes.TagsAttributes.Length * 2);
            tagsComponent.Attributes.TagsModifier = flags;

            // Policy: make sure the implementations of Tags in the mods update this if they ever modify the tags attributes.
            Messenger<Entity<TEntity>, CarbonLogLevel, string, Type>.Invoke(tagsComponent.AttributesModifiedEvent,
                tagsComponent.Entity, default(CarbonLogLevel), "Tags attributes modified - Tags modifier recalculated", tagsComponent.GetType());
        }


        #region TSim Implementations

        /// <summary>
        /// Tag values are 1-based and the flag index is tag - 1, so tag 1 checks bit 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasTag<TEntity>(Entity<TEntity> entity, Tag tag)
            where TEntity : EntityType
        {
            TagsComponent<TEntity> component = entity.Components.Tags;
            return component.Attributes.TagsAttributes.Get((int)tag - 1) == true;
        }
        #endregion

        /// <summary>
        /// Compiled only in DEBUG builds, because of the Conditional attribute. Release builds skip
        /// the check completely.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        public static void AssertCorrectTagsFlagsLength<TEntity>(TagsComponent<TEntity> tagsComponent)
            where TEntity : EntityType
        {
            if (tagsComponent.Attributes.TagsAttributes.Length != null && tagsComponent.Attributes.TagsAttributes.Length != (TagsAttributes.TagCount == 256 ? 0 : TagsAttributes.TagCount))
            {
                throw new ArgumentException("TagsAttributes of TagsComponent should store " + (TagsAttributes.TagCount == 256 ? 0 : TagsAttributes.TagCount) + " tags," +
                    " but instead stored (" + tagsComponent.Attributes.TagsAttributes.Length + ").");
            }
        }
    }
}
