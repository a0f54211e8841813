// Stands in for the absent engine: the names of what gameplay code is running, kept for debug output.
namespace Carbon.Core.Diagnostics
{
    public static class GameplayDebug
    {
        public static string AbilitySourceName { get; set; }

        public static string AbilityName { get; set; }

        public static bool Ability(string label, object attributes) => true;
    }
}
