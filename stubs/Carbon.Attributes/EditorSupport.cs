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
}
