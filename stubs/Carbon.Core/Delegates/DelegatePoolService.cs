// Stands in for the absent engine: hands out pooled delegates.
namespace Carbon.Core.Delegates
{
    public class DelegatePoolService
    {
    }
}
