/*
 * Gives a resource reporter an array of Tag references for its resource type, on top of what
 * ReportBaseAttributes holds.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class ResourceReporterAttributes : ReportBaseAttributes
    {
        /// <summary>
        /// Marked RequiredReference, but the setter stores any array, null included, and the getter
        /// returns that same array.
        /// </summary>
        private Reference<Tag>[] m_Tags;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ResourceReporterAttributes() {  }

        [RequiredReference]
        [PropertyMetadata(true, "Tag", "Tag",
            "The tag of the Resource type used by the reporter")]
        public Reference<Tag>[] Tags
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_Tags; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_Tags = value; }
        }
    }
}
