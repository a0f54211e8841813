// Stands in for the absent engine: editor kinds named by [Editor] (the host's tooling only).
namespace Carbon.Attributes.Editor
{
    public interface IReferenceEditor
    {
    }

    public class BlueprintEditor
    {
    }

    public class RequirementBaseEditor
    {
    }
}
