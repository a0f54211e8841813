using System;

namespace Carbon.Simulation
{
    /// <summary>
    /// Thrown when a commander joins or leaves a team in a way the team does not allow; the error
    /// says which.
    /// </summary>
    public sealed class TeamException : Exception
    {
        public enum TeamError
        {
            AlreadyJoined,
            TooManyCommanders,
            NotFound
        }

        public readonly TeamError Error;

        public TeamException(string message, TeamError error) : base(message)
        {
            Error = error;
        }
    }
}
