// Stands in for the absent engine: pooled delegate interfaces.
namespace Carbon.Core.Delegates
{
    public interface IActionDelegate
    {
    }

    public interface IActionDelegate<T>
    {
    }

    public interface IActionDelegate<T1, T2>
    {
    }

    public interface IParameterizedActionDelegate<T>
    {
    }

    public interface IUnparameterizedActionDelegate
    {
    }

    public interface IPredicateDelegate<T>
    {
    }

    public interface IParameterizedPredicateDelegate<T>
    {
    }
}
