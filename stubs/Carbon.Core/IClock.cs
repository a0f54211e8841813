// Stands in for the absent engine: the host's wall clock.
namespace Carbon.Core
{
    public interface IClock
    {
    }
}
