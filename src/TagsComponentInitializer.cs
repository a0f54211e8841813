using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Core.Utility;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Gives an entity whose blueprint has tags attributes its tags component, with the
    /// blueprint's tags set.
    /// </summary>
    public static class TagsComponentInitializer<TEntity> where TEntity : EntityType
    {
        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initializer(Entity<TEntity> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
        {
            AssertUtility.Assert(
                attributes is TagsAttributes, 
                string.Format("Attributes is not the expected type! Expected {0}, received {1}. Entity: {2}",
                nameof(TagsAttributes),
                attributes.GetType(),
                entity));
            TagsAttributes tagsBlueprintElement = attributes as TagsAttributes;
            if (tagsBlueprintElement == null)
            {
                #if DEBUG
                throw new InvalidOperationException("Non-TagsAttributes passed in!");
                #else
                return;
                #endif
            }
            
            entity.AttachComponent(TagsComponent<TEntity>.Reserve(tagsBlueprintElement));
        }
        #endregion
    }
}
