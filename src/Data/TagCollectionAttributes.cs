namespace Carbon.Simulation.Data
{
    using Attributes;
    using CoreAttributes = Core.Attributes;

    using System.Runtime.CompilerServices;
    using Core;

    /// <summary>
    /// A collection of tag labels
    /// </summary>
    [AttributeType]
    public sealed class TagCollectionAttributes : ObjectBase
    {
        private Reference<Tag>[] m_tags;

        /// <summary>
        /// Tag labels used for identification and classification of this entity
        /// </summary>
        [PropertyMetadata(true, "Tags", "Tags", "Tag labels used for identification and classification of this entity")]
        public Reference<Tag>[] Tags
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_tags; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_tags = value; }
        }
    }
}
