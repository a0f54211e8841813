using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Entities;
using Carbon.Entities.Factory;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static class TagsComponentInitializer<TEntity> where TEntity : EntityType
    {
        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initializer(Entity<TEntity> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
        {
            LogChannel.Logger.Assert(
                attributes is TagsBlueprintElement, 
                "Attributes is not the expected type! Expected {0}, received {1}. Entity: {2}",
                nameof(TagsBlueprintElement),
                attributes.GetType(),
                entity);
            TagsBlueprintElement tagsBlueprintElement = attributes as TagsBlueprintElement;
            if (tagsBlueprintElement == null)
            {
                #if DEBUG
                throw new InvalidOperationException("Non-TagsBlueprintElement passed in!");
                #else
                return;
                #endif
            }
            
            entity.AttachNewComponent<TagsComponent<TEntity>>(tagsBlueprintElement.Attributes);
        }
        #endregion
    }
}
