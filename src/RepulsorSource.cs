using System;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// A repulsor source together with the time it was recorded. Two records of the same source
    /// are equal whatever their times, so a repeated hit refreshes the time of its record.
    /// </summary>
    public struct RepulsorSource : IEquatable<RepulsorSource>
    {
        public Real Timestamp;
        public Target<Sim> Source;

        public bool Equals(RepulsorSource other) => Source.Equals(other.Source);

        public override bool Equals(object obj) => obj is RepulsorSource other && Equals(other);

        public override int GetHashCode() => Source.GetHashCode();
    }
}
