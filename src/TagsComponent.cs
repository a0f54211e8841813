/*
 * A pooled component recording which tags an entity carries, as one flag per tag id, together with
 * its tags attributes and a list of tag modifications. Reserve sets the flag of every tag in the
 * attributes, AddTag sets further flags, and Contains reads a flag by the tag's id. Releasing the
 * component to the pool clears the list and every flag.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Service;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public class TagsComponent<TEntity> : PooledComponentBase<TEntity, TagsComponent<TEntity>>
        where TEntity : EntityType
    {
        #region Fields
        
        private TagsAttributes mAttributes;

        /// <summary>
        /// One flag per tag id (TagsHelper.GetMaxTagsFlagsLength), sized again when a component
        /// is reserved after the game data's tag count changed.
        /// </summary>
        public BoolArray LiveTagsFlags;
        
        public const int kMaxExpectedModfications = 3;
        public readonly Collection<IdentifiedTagModification> TagModifications;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TagsComponent()
        {
            TagModifications = new Collection<IdentifiedTagModification>(kMaxExpectedModfications);
            LiveTagsFlags = new BoolArray(TagsHelper.GetMaxTagsFlagsLength());
        }
        
        #endregion Fields
        
        #region Properties

        public TagsAttributes Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mAttributes;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => mAttributes = value;
        }
        
        #endregion Properties
        
        #region Methods
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TagsComponent<TEntity> Reserve<TOwner>(TagsAttributes attributes, Entity<TOwner> owner) where TOwner : EntityType
        {
            return Reserve(attributes);
        }

        /// <summary>
        /// The entity carries the tag from now on (a tag the data gave no id carries nothing).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddTag(Tag tag)
        {
            int id = tag == null ? 0 : tag.TagID.Value;
            // Ids outside 1 to Length - 1 are ignored. Example: with 10 flags, id 0 and id 10 set
            // nothing, while id 9 sets the last flag.
            if (id > 0 && id < LiveTagsFlags.Length)
            {
                LiveTagsFlags.SetValue(id, true);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TagsComponent<TEntity> Reserve(TagsAttributes attributes)
        {
            TagsComponent<TEntity> component = Reserve();
            // Example: a component reused with 8 flags after TagsHelper.GetMaxTagsFlagsLength()
            // became 12 gets a new 12-flag array; a component whose length still matches keeps its
            // old array.
            if (component.LiveTagsFlags.Length != TagsHelper.GetMaxTagsFlagsLength())
            {
                component.LiveTagsFlags = new BoolArray(TagsHelper.GetMaxTagsFlagsLength());
            }

            for (int blueprintTags = 0; blueprintTags < attributes.Tags.Count; ++blueprintTags)
            {
                // Flags are only ever set here, never cleared; OnPoolObjectReleased is what clears
                // the flags of a reused component.
                component.LiveTagsFlags[attributes.Tags[blueprintTags].TagID.Value] = true;
            }

            component.Attributes = attributes;

            return component;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            this.TagModifications.Clear();
            // Every flag is cleared, not only the blueprint's, because AddTag may have set others.
            for (int index = 0; index < this.LiveTagsFlags.Length; ++index)
            {
                this.LiveTagsFlags.SetValue(index, false);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Contains(Tag tag)
        {
            // Reads the flag at the tag's id: true once Reserve or AddTag has set it, until the
            // component is released.
            return this.LiveTagsFlags[tag.TagID.Value];
        }
        #endregion
    }
}
