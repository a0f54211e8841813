// Stands in for the absent engine: a subsystem's use of service T, bound by ServiceContext.SetUp.
namespace Carbon.Core.Services
{
    public interface IUse<T>
    {
        void Bind(T service);
        void Unbind(T service);
    }
}
