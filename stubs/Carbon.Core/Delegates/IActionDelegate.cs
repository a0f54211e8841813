// Stands in for the absent engine: interfaces of the pooled delegates.
namespace Carbon.Core.Delegates
{
    public interface IActionDelegate
    {
        void Execute();
    }

    public interface IActionDelegate<T>
    {
        void Execute(T argument);
    }

    public interface IActionDelegate<T1, T2>
    {
        void Execute(T1 first, T2 second);
    }

    public interface IParameterizedActionDelegate<T>
    {
        void Execute(T argument);
    }

    public interface IUnparameterizedActionDelegate
    {
        void Execute();
    }

    public interface IPredicateDelegate<T>
    {
        bool Execute(T argument);
    }

    public interface IParameterizedPredicateDelegate<T>
    {
        bool Execute(T argument);
    }
}
