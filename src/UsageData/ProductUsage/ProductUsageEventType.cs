/*
 * A closed set of product-usage event names. The constructor is private, so the static fields
 * below are the only instances, and callers pass these instead of raw strings.
 */
namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.ProductUsage
{
    public sealed class ProductUsageEventType
    {
        public string EventType { get; }

        private ProductUsageEventType(string eventType)
        {
            EventType = eventType;
        }

        /// <summary>
        /// Each dotted string is the reported event type, and RateLimitingUsageReporter passes it
        /// to its product limiter as the event's name.
        /// </summary>
        public static readonly ProductUsageEventType CandidateCompleted = new ProductUsageEventType("candidate.completed");
        public static readonly ProductUsageEventType CodeAnalysisAction = new ProductUsageEventType("code.analysis.action");
        public static readonly ProductUsageEventType DatabaseRefactoring = new ProductUsageEventType("database.refactoring");
        public static readonly ProductUsageEventType FormattingInvoked = new ProductUsageEventType("formatting.invoked");
        public static readonly ProductUsageEventType ResultsGridAction = new ProductUsageEventType("results.grid.action");
        public static readonly ProductUsageEventType ScriptRefactoring = new ProductUsageEventType("script.refactoring");
        public static readonly ProductUsageEventType TabHistoryUsed = new ProductUsageEventType("tab.history.used");
   }
}
