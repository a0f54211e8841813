using System;

namespace Carbon.Simulation
{
    /// <summary>
    /// Thrown by the command buffer when it runs out of channels or reads corrupt command data.
    /// </summary>
    public sealed class SimCommandBufferException : Exception
    {
        public SimCommandBufferException(string message) : base(message)
        {
        }
    }
}
