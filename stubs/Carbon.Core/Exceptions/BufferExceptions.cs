// Stands in for the absent engine: a pooled buffer found larger or smaller than it was made.
namespace Carbon.Core.Exceptions
{
    public sealed class BufferOverflowException : CarbonException
    {
        public BufferOverflowException(string message) : base(message)
        {
        }
    }

    public sealed class BufferUnderflowException : CarbonException
    {
        public BufferUnderflowException(string message) : base(message)
        {
        }
    }
}
