/*
 * An ObjectBase layer holding an array of DecalObjectAttributes, exposed through DecalObjects
 * under the JsonElement name DecalLayer. The array starts null, and the setter stores the caller's
 * reference as is.
 */
using Carbon.Attributes;
using Carbon.Core;
using LitJson;
using static System.Runtime.CompilerServices.MethodImplAttribute;
using static System.Runtime.CompilerServices.MethodImplOptions;
using System.Runtime.CompilerServices;

namespace Carbon.Levels
{
    [AttributeType]
    public class DecalObjectLayer : ObjectBase
    {
        DecalObjectAttributes[] mDecalObjects;

        [PropertyMetadata(true, "Decal Layer Objects", "Misc", "Decal Layer  Reference")]
        [JsonElement(Name = "DecalLayer")]
        public DecalObjectAttributes[] DecalObjects { [MethodImpl(NoInlining)] get { return mDecalObjects; } [MethodImpl(NoInlining)] set { mDecalObjects = value; } }
    }
}
