/*
 * Defines a closed set of capabilities. The private constructor means only these static instances
 * exist. Each one converts implicitly to its lowercase name, which lets it be passed straight into
 * string-keyed dictionaries and payloads.
 */
namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Capabilities
{
	public sealed class Capability
	{
		private readonly string _name;

		public static readonly Capability CodeCompletion = new Capability("codecompletion");
		public static readonly Capability CodeAnalysis = new Capability("codeanalysis");
		public static readonly Capability Formatting = new Capability("formatting");
		public static readonly Capability ResultsGrid = new Capability("resultsgrid");
		public static readonly Capability TabHistory = new Capability("tabhistory");

		public static readonly Capability Onboarding = new Capability("onboarding");

		private Capability(string name)
		{
			_name = name;
		}

		public static implicit operator string(Capability capability)
		{
			return capability._name;
		}
	}
}
