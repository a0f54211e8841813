// Stands in for the absent engine: developer switches the host sets from its debug configuration.
namespace Carbon.Core
{
    public static class DevOptions
    {
        public static bool DisableCommandValidation { get; set; }
        public static bool DebugCheatsEnabled { get; set; }
    }
}
