using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// One tag change of a ChangeTagsActionProvider: the tag and whether it is enabled or disabled.
    /// (Declared beside the other version's provider in the kept-out ChangeTagsActionProvider.cs.)
    /// </summary>
    public class TagModification
    {
        [RequiredReference]
        [PropertyMetadata(true, "Tag", "Modification", "The tag that will be changed.")]
        public Reference<Data.Tag> Tag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [PropertyMetadata(true, "Modification Type", "Modification", "Whether the tag should be enabled or disabled.")]
        public TagModificationType ModificationType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
