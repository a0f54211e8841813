// Stands in for the absent engine: the utilities' log, named only by a using alias.
namespace Carbon.Utilities
{
    public static class Log
    {
    }
}
