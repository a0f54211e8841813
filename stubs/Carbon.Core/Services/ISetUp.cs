// Stands in for the absent engine: a subsystem that ServiceContext sets up after binding and tears down in reverse order.
namespace Carbon.Core.Services
{
    public interface ISetUp
    {
        void SetUp();
        void TearDown();
    }

    public interface IDependentSubsystem
    {
        void AddSubsystemDependents(ServiceContext context);
    }
}
