/*
 * Gives ability data types a shared base with one flag, IsBoundToRoster, which JSON never reads or
 * writes and which starts false.
 */
using Carbon.Core;
using Carbon.Core.Utility;
using Carbon.Attributes;
using Carbon.Simulation.Vision;
using LitJson;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    public abstract class AbilityObjectBase : ObjectBase
    {
        /// <summary>
        /// Because JSON skips it both ways, a loaded object keeps false until code sets it.
        /// </summary>
        [JsonIgnore(JsonIgnore.Serialization | JsonIgnore.Deserialization)]
        [DirectCopyOnMigration]
        [PropertyMetadata(false, "", "", "")]
        public bool IsBoundToRoster { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; } = false;
    }
}
