/*
 * Declares named markers that callers open with Auto inside a using block. Auto returns a readonly
 * Scope struct that holds only its marker, so opening a scope puts no new object on the heap.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Named profiler scopes of the simulation (`using (SimProfile.X.Auto())`). A scope only marks
    /// time for the host; it changes no simulation state.
    /// </summary>
    public static class SimProfile
    {
        /// <summary>
        /// nameof makes each marker's Name equal to its field name, so renaming the field also
        /// renames the marker.
        /// </summary>
        public static readonly Marker Goals_EnterAutomatic = new Marker(nameof(Goals_EnterAutomatic));
        public static readonly Marker Goals_EnterPending = new Marker(nameof(Goals_EnterPending));
        public static readonly Marker Goals_EnterDefault = new Marker(nameof(Goals_EnterDefault));

        public sealed class Marker
        {
            public readonly string Name;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Marker(string name)
            {
                Name = name;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Scope Auto()
            {
                return new Scope(this);
            }
        }

        /// <summary>
        /// Because the scope is a struct, a using block disposes it without boxing it.
        /// </summary>
        public readonly struct Scope : IDisposable
        {
            public readonly Marker Marker;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Scope(Marker marker)
            {
                Marker = marker;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Dispose()
            {
            }
        }
    }
}
