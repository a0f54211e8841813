using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// The simulation's entity kind: every simulation entity is an Entity&lt;Sim&gt;, and the
    /// simulation's processors run over an EntityProcess&lt;Sim, SimCreationPayload&gt;.
    /// </summary>
    public sealed partial class Sim : EntityType
    {
    }
}
