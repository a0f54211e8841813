using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation
{
    /// <summary>
    /// An ability assigned to an AI entity: the ability and the target it is used at, each named by
    /// the key of its data; the entity carries it as a component while it holds the assignment.
    /// </summary>
    [AttributeType]
    public sealed class AIAssignedAbilityComponentAttributes : EntityBlueprintElement
    {
        [PropertyMetadata(true, "Ability Key", "AI", "The name of the ability assigned.")]
        public string AbilityKey { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [PropertyMetadata(true, "Target Key", "AI", "The name of the game object the ability is used at.")]
        public string TargetKey { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
