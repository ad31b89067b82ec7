/*
 * A name/value pair in a feature event; reporters send the value as its ToString text.
 */
namespace ZalriLio.SQLPrompt.UsageReporting.UsageData
{
	public record PayloadItem(string Name, object Value);
}
