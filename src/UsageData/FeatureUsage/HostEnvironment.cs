/*
 * Possible host applications; zero is Unknown, the enum's default value.
 */
namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage
{
    public enum HostEnvironment
    {
        Unknown = 0,
        SqlServerManagementStudio = 1,
        VisualStudio = 2,
        AzureDataStudio = 3,
    }
}
