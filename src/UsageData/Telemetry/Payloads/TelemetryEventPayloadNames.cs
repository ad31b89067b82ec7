/*
 * Key names used in telemetry event payloads. The snake_case values are the keys actually sent, so
 * changing one changes what consumers receive.
 */
namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Telemetry.Payloads
{
    public static class TelemetryEventPayloadNames
    {
        public const string CandidateLinePosition = "candidate_line_position";
        public const string CharsBeforeCompletion = "chars_before_completion";
        public const string CharsAfterCompletion = "chars_after_completion";
        public const string CompletedCandidateLength = "completed_candidate_length";
        public const string RankedSuggestionsEnabled = "ranked_suggestions_enabled";
    }
}
