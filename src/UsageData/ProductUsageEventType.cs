/*
 * A closed set of product usage event names, since the private constructor allows only these
 * fields and the ones ForTests makes. Reporters send the EventType string, and the product rate
 * limiter uses it as its key, so instances with the same string share one limit.
 */
namespace ZalriLio.SQLPrompt.UsageReporting.UsageData
{
	public sealed class ProductUsageEventType
	{
		public static readonly ProductUsageEventType CandidateCompleted = new ProductUsageEventType("candidate.completed");
		public static readonly ProductUsageEventType CodeAnalysisAction = new ProductUsageEventType("code.analysis.action");
		public static readonly ProductUsageEventType DatabaseRefactoring = new ProductUsageEventType("database.refactoring");
		public static readonly ProductUsageEventType FormattingInvoked = new ProductUsageEventType("formatting.invoked");
		public static readonly ProductUsageEventType ResultsGridAction = new ProductUsageEventType("results.grid.action");
		public static readonly ProductUsageEventType ScriptRefactoring = new ProductUsageEventType("script.refactoring");
		public static readonly ProductUsageEventType TabHistoryUsed = new ProductUsageEventType("tab.history.used");

		public static ProductUsageEventType ForTests()
		{
			// Each call makes a new instance, but all of them carry the same "testing" name.
			return new ProductUsageEventType("testing");
		}

		public string EventType { get; }

		private ProductUsageEventType(string eventType)
		{
			EventType = eventType;
		}
	}
}
