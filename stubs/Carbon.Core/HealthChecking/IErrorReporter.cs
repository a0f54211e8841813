// Stands in for the absent engine: where fatal errors are reported to the host.
using System;

namespace Carbon.Core.HealthChecking
{
    public enum ErrorReportSeverity
    {
        Fatal
    }

    public sealed class ErrorReport
    {
        public ErrorReport(ErrorReportSeverity severity, string title, string description, Exception exception)
        {
            Severity = severity;
            Title = title;
            Description = description;
            Exception = exception;
        }

        public ErrorReportSeverity Severity { get; }
        public string Title { get; }
        public string Description { get; }
        public Exception Exception { get; }
    }

    public interface IErrorReporter
    {
        void PostReport(ErrorReport report);
    }
}
