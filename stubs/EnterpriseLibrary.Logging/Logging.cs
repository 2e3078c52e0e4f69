// Replacement for the EnterpriseLibrary.Logging assembly, which NuGet does not serve here: only the
// members that AppUtility calls. Logger.Write hands each entry to System.Diagnostics.Trace, so the
// listeners that a site configures in <system.diagnostics> record it.
using System.Diagnostics;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
	public class LogEntry
	{
		public string Title { get; set; }
		public string Message { get; set; }
		public TraceEventType Severity { get; set; } = TraceEventType.Information;
	}

	public static class Logger
	{
		public static void Write(LogEntry entry)
		{
			Trace.WriteLine(string.Format("{0} {1} {2}", entry.Severity, entry.Title, entry.Message));
		}
	}
}
