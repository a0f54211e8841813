using System.Runtime.CompilerServices;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    ///     A reporter that is capable of generating a report as a string which can further be printed with the debug service.
    /// </summary>
    /// <typeparam name="TReporter">The reporter type of the current instance that derives from this reporter.</typeparam>
    public class ReporterWithAttributes<TReporter, TAttributes> : ReporterBase where TReporter : ReporterWithAttributes<TReporter, TAttributes>, new() where TAttributes : ReportBaseAttributes
    {
        /// <summary>
        ///     The hash that is used to identiy the reporter between different instances.
        /// </summary>
        private static int sReporterID;

        /// <summary>
        ///     The attributes the reporter was created with.
        /// </summary>
        private TAttributes mAttributes;

        /// <summary>
        ///     The hash that is used to identiy the reporter between different instances.
        /// </summary>
        public static int ID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => sReporterID;
        }

        /// <summary>
        ///     The attributes the reporter was created with.
        /// </summary>
        public TAttributes Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.mAttributes;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => this.mAttributes = value;
        }

        /// <summary>
        /// Instances are built only through Create so that Attributes are in place before
        /// Initialize.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ReporterWithAttributes()
        {
        }


        /// <summary>
        ///     Creates a new reporter and returns it.
        /// </summary>
        /// <param name="attributes">The attributes of the new reporter.</param>
        /// <returns>The newly created reporter.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TReporter Create(TAttributes attributes)
        {
            var instance = new TReporter();
            // Attributes must be assigned before Initialize, because initialization hooks such as
            // OnInitialize read them.
            instance.Attributes = attributes;
            // Initialize runs last, after the attributes are set, and before the instance is
            // returned.
            instance.Initialize();

            return instance;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        static ReporterWithAttributes()
        {
            // Each closed generic type gets its own static ID, computed once from the full name of
            // TReporter. Two reporters with colliding name hashes would clash in the service map.
            sReporterID = typeof(TReporter).FullName.GetHashCode();
        }
    }
}
