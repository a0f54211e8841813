using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    ///     The service that handles and manages all reporters.
    /// </summary>
    public sealed class ReporterService
    {
        /// <summary>
        ///     The the expected amount of reporters that will be loaded in to the service to avoid having to resize it during loading.
        /// </summary>
        private const int kExpectedAmountOfReporters = 3;

        /// <summary>
        ///     Defines all the reporter instances for easy and quick lookup.
        /// </summary>
        private Dictionary<int, ReporterBase> mReporterMap;

        /// <summary>
        /// The reporter the AI's processors report their decisions to (none kept here).
        /// </summary>
        public object Reporter => null;

        /// <summary>
        /// The reporter of the type, when one was added (none: null).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Get<TReporter>(out TReporter reporter) where TReporter : class
        {
            reporter = null;
            foreach (ReporterBase candidate in mReporterMap.Values)
            {
                if (candidate is TReporter match)
                {
                    reporter = match;
                    return;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ReporterService()
        {
            this.mReporterMap = new Dictionary<int, ReporterBase>(kExpectedAmountOfReporters);
        }


        /// <summary>
        ///     Adds a new reporter to the service.
        /// </summary>
        /// <typeparam name="TReporter">The type of the reporter added.</typeparam>
        /// <param name="reporter">The reporter instance to add.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddReporter<TReporter>(Reporter<TReporter> reporter) where TReporter : Reporter<TReporter>, new()
        {
            // Dictionary.Add throws on a duplicate key, so each reporter type can be registered
            // only once. A second instance of the same type fails here rather than replacing the
            // first.
            this.mReporterMap.Add(Reporter<TReporter>.ID, reporter);
        }


        /// <summary>
        ///     Adds a new reporter to the service.
        /// </summary>
        /// <typeparam name="TReporter">The type of the reporter added.</typeparam>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddReporter<TReporter, TAttributes>(ReporterWithAttributes<TReporter, TAttributes> reporter) where TReporter : ReporterWithAttributes<TReporter, TAttributes>, new() where TAttributes : ReportBaseAttributes
        {
            // The key is the ID of the reporter type alone, so registration throws if a reporter
            // of this type already exists.
            this.mReporterMap.Add(ReporterWithAttributes<TReporter, TAttributes>.ID, reporter);
        }


        /// <summary>
        ///     Gets a reporter of a certain reporter type from the service.
        /// </summary>
        /// <typeparam name="TReporter">The type of the reporter to get.</typeparam>
        /// <returns>The reporter instance.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TReporter GetReporter<TReporter>() where TReporter : Reporter<TReporter>, new()
        {
            // The indexer throws KeyNotFoundException when the reporter was never added, and the
            // cast relies on the ID being unique to TReporter.
            return (TReporter)this.mReporterMap[Reporter<TReporter>.ID];
        }


        /// <summary>
        ///     Gets a reporter of a certain reporter type from the service.
        /// </summary>
        /// <typeparam name="TReporter">The type of the reporter to get.</typeparam>
        /// <returns>The reporter instance.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TReporter GetReporter<TReporter, TAttributes>() 
            where TReporter : ReporterWithAttributes<TReporter, TAttributes>, new()
            where TAttributes : ReportBaseAttributes
        {
            // The indexer throws when no reporter of this type was added. Use HasReporter with the
            // type's ID to check first.
            return (TReporter)this.mReporterMap[ReporterWithAttributes<TReporter, TAttributes>.ID];
        }

        /// <summary>
        ///     Removes the reporter of a certain reporter type from the service; nothing happens when none was added.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveReporter<TReporter, TAttributes>()
            where TReporter : ReporterWithAttributes<TReporter, TAttributes>, new()
            where TAttributes : ReportBaseAttributes
        {
            this.mReporterMap.Remove(ReporterWithAttributes<TReporter, TAttributes>.ID);
        }

        /// <summary>
        ///     Takes a reporter added with AddReporter out of the service again; nothing happens when another of its type was added.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReleaseReporter<TReporter>(Reporter<TReporter> reporter) where TReporter : Reporter<TReporter>, new()
        {
            if (this.mReporterMap.TryGetValue(Reporter<TReporter>.ID, out ReporterBase added) && added == reporter)
            {
                this.mReporterMap.Remove(Reporter<TReporter>.ID);
            }
        }

        /// <summary>
        /// The id must be the static ID of the reporter type, the same key used by AddReporter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasReporter(int id)
        {
            return this.mReporterMap.ContainsKey(id);
        }
    }
}
