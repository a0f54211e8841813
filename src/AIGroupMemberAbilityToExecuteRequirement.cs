using Carbon.Core;
using Carbon.Attributes;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// This requirement evaluates whether or not an entity is a valid target for an ability that uses the SetMemberAbilityToExecute command
    /// for applying its affect to entity group members.
    /// </summary>
    [AttributeType]
    public sealed class AIGroupMemberAbilityToExecuteRequirement : RequirementBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AIGroupMemberAbilityToExecuteRequirement() { }
    }
}
