// Stands in for the absent engine: data-editor support types (tooltips and path autocompletion; host only).
namespace Carbon.Attributes
{
    public interface IAutocompletePathContextProvider
    {
        object GetRootContextObject();
    }

    public class ParameterizedTooltipAttributes
    {
    }

    // The editor's registry of fields that hold references (for reference tracking while editing);
    // the simulation reads no entry of it.
    public static class ObjectReferencer
    {
        public static void AddReferenceBehavior<T>(string fieldName, string referencePath)
        {
        }
    }
}
