using Carbon.Attributes;

namespace Carbon.Simulation
{
    /// <summary>
    /// Data entry naming one reason why a requirement or a transaction failed; requirements and
    /// inventories refer to it, and the validator collects the ones that apply.
    /// </summary>
    public class FailureID : ObjectBase
    {
    }
}
