using System.Runtime.CompilerServices;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    ///     A reporter that is capable of generating a report as a string which can further be printed with the debug service.
    /// </summary>
    /// <typeparam name="TReporter">The reporter type of the current instance that derives from this reporter.</typeparam>
    public class Reporter<TReporter> : ReporterBase where TReporter : Reporter<TReporter>, new()
    {
        /// <summary>
        ///     The hash that is used to identiy the reporter between different instances.
        /// </summary>
        private static int sReporterID;


        /// <summary>
        ///     The hash that is used to identiy the reporter between different instances.
        /// </summary>
        public static int ID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => sReporterID;
        }


        /// <summary>
        /// Only reachable through new() from Create, which runs Initialize before handing the
        /// instance out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected Reporter()
        {
        }


        /// <summary>
        ///     Creates a new reporter and returns it.
        /// </summary>
        /// <returns>The newly created reporter.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TReporter Create()
        {
            // The new() constraint on TReporter lets the base build the derived type without
            // reflection.
            var instance = new TReporter();
            // Initialize runs before the instance is returned, so callers never see an
            // uninitialized reporter.
            instance.Initialize();

            return instance;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        static Reporter()
        {
            // The ID is a hash of the full type name, so it is stable across instances but two
            // distinct types could share the same value.
            sReporterID = typeof(TReporter).FullName.GetHashCode();
        }
    }
}
