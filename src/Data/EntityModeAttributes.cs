using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// This class represents settings for transitions between modes
    /// This includes all the modes the entity has and how it transitions between the
    /// different modes
    /// </summary>
    [AttributeType]
    public sealed class EntityModeAttributes : EntityBlueprintElement
    {
        #region Fields
        /// <summary>
        /// Every instance starts with its own empty collection. The setter replaces the instance,
        /// and it can be set to null.
        /// </summary>
        private EntityModeCollection mEntityModeCollection = new EntityModeCollection();
        #endregion

        [PropertyMetadata(true, "Entity Mode Collection", "Entity Mode", "The collection of Entity Mode settings for this entity")]
        public EntityModeCollection EntityModeCollection
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mEntityModeCollection; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mEntityModeCollection = value; }
        }
    }
}
