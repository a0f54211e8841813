// Stands in for the absent engine: the stages a subsystem can be added under; earlier stages set up first.
namespace Carbon.Core.Services
{
    public enum PreSetUp
    {
        Events = -100,
    }

    public enum SetUpDependents
    {
        Distribution = -50,
    }

    public enum StartupSequence
    {
        Services = 0,
    }
}
